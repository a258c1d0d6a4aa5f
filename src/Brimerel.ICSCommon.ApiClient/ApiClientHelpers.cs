/*
 * Shared helpers for API clients: an attribute recording a class's expected coverage level, a
 * single shared instance that reads the cloud root URL from the app settings, and an extension
 * that walks an exception chain down to its end.
 */
using System;
using Brimerel.ICSCommon.Util.Utility;

namespace Brimerel.ICSCommon.ApiClient
{
    public enum CoverageLevel
    {
        None,
        InternalImplementationIrrelevant
    }

    /// <summary>
    /// Marks the test coverage expected of a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExpectedCodeCoverageAttribute : Attribute
    {
        public ExpectedCodeCoverageAttribute(CoverageLevel coverageLevel)
        {
            CoverageLevel = coverageLevel;
        }

        public CoverageLevel CoverageLevel { get; }
    }

    /// <summary>
    /// Links into the Brimerel cloud web application.
    /// </summary>
    public class AdaptLinkHelper
    {
        public static AdaptLinkHelper Instance { get; } = new AdaptLinkHelper();

        public string BrimerelCloudRootUrl()
        {
            // The URL is read from the settings on every call rather than kept by the instance.
            return AppConfigValues.Instance.BrimerelCloudRootUrl;
        }
    }

    public static class ExceptionExtensions
    {
        public static Exception GetInnermostException(this Exception exception)
        {
            // Follows InnerException until there is none. For example, A wrapping B wrapping C
            // gives C, an exception without an inner one returns itself, and a null argument
            // returns null.
            while (exception?.InnerException != null)
            {
                exception = exception.InnerException;
            }

            return exception;
        }
    }
}
