/*
 * Creates TFC SDK clients for the notification-manager, AMP and DeviceConnect services, all
 * against one base URI and service id. Each SSO method authenticates as the given principal and
 * each System method passes a null principal; every call builds a fresh auth provider and client,
 * so no client is shared between callers. The user-lookup helpers use the system AMP client and
 * block until its reply arrives.
 */
using System;
using TFC.SDK.DeviceConnect;
using TFC.SDK.Core.Auth.Interface;
using TFC.SDK.Core.Auth;
using TFC.SDK.NM;
using System.Net.Http;
using System.Threading.Tasks;
using TFC.SDK.AMP;

namespace Brimerel.ICSCommon.Logic.Repository {
    public class TFCSDKFactory : ITFCSDKFactory {
        private readonly string _baseUri;
        private readonly string _serviceId;

        /// <summary>
        /// Both values are stored unchecked and reused by every client this factory creates.
        /// </summary>
        public TFCSDKFactory(string baseUri, string serviceId) {
            _serviceId = serviceId;
            _baseUri = baseUri;
        }

        /// <summary>
        /// Credentials pair the service id with principalId; the third client constructor argument
        /// is passed as null for every client made here.
        /// </summary>
        public INotificationManagerAsync GetNMClientSSO(string principalId) {
            IMutableAuthKeyProvider authProvider = new DefaultAuthKeyProvider();
            authProvider.setCredentials(_serviceId, principalId);
            TFC.SDK.NM.NotificationManagerAsyncClient client =
                new TFC.SDK.NM.NotificationManagerAsyncClient(_baseUri,authProvider,null);
            return client;
        }

        public INotificationManagerAsync GetNMClientSystem() {
            IMutableAuthKeyProvider authProvider = new DefaultAuthKeyProvider();
            authProvider.setCredentials(_serviceId, null);
            TFC.SDK.NM.NotificationManagerAsyncClient client = 
                new TFC.SDK.NM.NotificationManagerAsyncClient(_baseUri, authProvider, null);
            return client;
        }

        public IAMPAsync GetAMPClientSSO(string principalId) {
            IMutableAuthKeyProvider authProvider = new DefaultAuthKeyProvider();
            authProvider.setCredentials(_serviceId, principalId);
            TFC.SDK.AMP.AMPAsyncClient client = new TFC.SDK.AMP.AMPAsyncClient(_baseUri, authProvider, null);
            return client;
        }

        public IAMPAsync GetAMPClientSystem() {
            IMutableAuthKeyProvider authProvider = new DefaultAuthKeyProvider();
            authProvider.setCredentials(_serviceId, null);
            TFC.SDK.AMP.AMPAsyncClient client = new TFC.SDK.AMP.AMPAsyncClient(_baseUri, authProvider, null);
            return client;
        }

        public IDeviceConnect GetDeviceConnectClientSSO(string principalId) {
            IMutableAuthKeyProvider authProvider = new DefaultAuthKeyProvider();
            authProvider.setCredentials(_serviceId, principalId);
            DeviceConnectClient client = new DeviceConnectClient(_baseUri, authProvider, null);
            return client;
        }
        public IDeviceConnect GetDeviceConnectClientSystem() {
            IMutableAuthKeyProvider authProvider = new DefaultAuthKeyProvider();
            authProvider.setCredentials(_serviceId, null);
            DeviceConnectClient client =
                new DeviceConnectClient(_baseUri, authProvider, null);
            return client;
        }
        /// <summary>
        /// Rejects a null or empty name with an ArgumentException whose message is the name itself,
        /// then asks the AMP system API for the user's details and returns only FullName.
        /// </summary>
        public string GetUserFullName(string username) {
            if (String.IsNullOrEmpty(username))
                throw new ArgumentException(username);
            TFC.SDK.AMP.Model.UserInfoRequest request =
                new TFC.SDK.AMP.Model.UserInfoRequest();
            request.Username = username; 
            var ampAsyncClient = GetAMPClientSystem();
            // Task.Run starts the async call on the thread pool and .Result blocks the caller
            // until it ends; a failed call surfaces as AggregateException.
            var response = Task.Run(() => { return ampAsyncClient.GetUserDetailsV3SystemApiAsync(request); }).Result;
            return response.FullName;
        }

        /// <summary>
        /// Gets the user details from AMP
        /// </summary>
        /// <param name="username">user name is the email</param>
        public TFC.SDK.AMP.Model.UserInfoResponse GetUserDetails(string username) {
            // Same lookup as GetUserFullName, but the whole response is returned; a null or empty
            // name throws ArgumentException.
            if (String.IsNullOrEmpty(username))
                throw new ArgumentException(username);
            TFC.SDK.AMP.Model.UserInfoRequest request =
                new TFC.SDK.AMP.Model.UserInfoRequest();
            request.Username = username;
            var ampAsyncClient = GetAMPClientSystem();
            var response = Task.Run(() => { return ampAsyncClient.GetUserDetailsV3SystemApiAsync(request); }).Result;
            return response;
        }
    }
}
