/*
 * Plain data carriers: a command response holding only an error message, and an action given as a
 * name with parameters of any type.
 */
namespace Brimerel.ICSCommon.Model.Gw
{
    public class ICSCommandResponse
    {
        public string ErrorMessage { get; set; }
    }

    public class ActionDetails
    {
        public string ActionName { get; set; }
        public object Parameters { get; set; }
    }
}
