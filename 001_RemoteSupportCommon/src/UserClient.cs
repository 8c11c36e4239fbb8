/*
 * Wraps the remote support server's HTTP API as static async calls over one shared HttpClient.
 * Every request is built by CreateSignedMessage, which asks SignatureHelper for a signature over
 * method, URI and body and sends it with the stored signature GUID and a timestamp as headers.
 * Both login paths, by user credentials or by machine id, store the server's SignatureKey and
 * SignatureGuid in GlobalSettings and then claim the current computer, so later requests carry the
 * new GUID. RefreshUserInfoAsync falls back to a machine login on a 401 and stores the user's info
 * and logged-in state in shared static members. Most calls catch and log every exception and
 * return false or null; GetMachineUserSignatureKeyAsync and GetLoginResponseAsync throw and leave
 * catching to their callers.
 */
using CentralizedAPI.Reports;
using CentralizedAPI.Responses;
using Newtonsoft.Json;
using log4net;
using RemoteSupportCommon.Helpers;
using RemoteSupportCommon.Settings;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web;

namespace RemoteSupportCommon
{
    public static class UserClient
    {
        /// <summary>
        /// One logger for the whole class; every caught exception in the methods below is written
        /// here along with a message.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger("UserClient");
        /// <summary>
        /// A single HttpClient is created once in the static constructor and reused by every
        /// request in this class, so no method disposes it.
        /// </summary>
        private static readonly HttpClient client;
        /// <summary>
        /// Within this class only RefreshUserInfoAsync assigns it, setting it to true after a
        /// successful user info fetch. The public setter lets other code change it.
        /// </summary>
        public static bool IsLoggedIn { get; set; } = false;
        /// <summary>
        /// Header names shared by CreateSignedMessage. The three headers are added together or not
        /// at all.
        /// </summary>
        private static string SignatureHeaderName = "X-SIGNATURE";
        private static string SignatureGuidHeaderName = "X-SIGNATURE-GUID";
        private static string TimestampHeaderName = "X-TIMESTAMP";
        /// <summary>
        /// Last user info received from the server. RefreshUserInfoAsync and ChangeUserInfoAsync
        /// replace it on success and leave it unchanged on failure, so it stays null until one of
        /// them succeeds.
        /// </summary>
        public static ClientUserInfoResponse userInfo;

        static UserClient()
        {
            // Attached to the process-wide ServicePointManager before the shared client exists. It
            // accepts a server certificate only when validation reported no SSL policy errors.
            ServicePointManager.ServerCertificateValidationCallback += (requestSender, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
            client = new HttpClient(new HttpClientHandler());
        }
        /// <summary>
        /// Builds, but does not send, a request with a JSON Accept header, optional signature
        /// headers and an optional JSON body. Callers must use a new message for each send, because
        /// an HttpRequestMessage cannot be sent twice.
        /// </summary>
        public static HttpRequestMessage CreateSignedMessage(HttpMethod method, string uri, string serializedBodyContent = null)
        {
            string generatedSignature;
            string timestamp;
            // A failed signature attempt is only logged. The request is still built and returned,
            // and the header check below decides whether it goes out signed.
            if (!SignatureHelper.TryGenerateSignature(method.Method, uri, out generatedSignature, out timestamp, serializedBodyContent))
            {
                log.Error("Cannot generate signature");
            }
            var message = new HttpRequestMessage() { Method = method, RequestUri = new Uri(uri) };
            // HttpRequestHeader.Accept.ToString() yields the enum name "Accept", which is used as
            // the header name.
            message.Headers.Add(HttpRequestHeader.Accept.ToString(), "application/json");
            // When the signature is null or empty, none of the three signature headers are added
            // and the request goes out unsigned. The GUID is read at call time, so a request built
            // after a login carries the GUID that login stored.
            if (!string.IsNullOrEmpty(generatedSignature))
            {
                string signatureGuid = GlobalSettings.SignatureGuid.ToString();
                message.Headers.Add(SignatureGuidHeaderName, signatureGuid);
                message.Headers.Add(SignatureHeaderName, generatedSignature);
                message.Headers.Add(TimestampHeaderName, timestamp);
            }
            // The body is attached only when non-empty. The same string was passed to the
            // signature generator above, so the body that is sent matches the body that was
            // signed.
            if (!string.IsNullOrEmpty(serializedBodyContent))
            {
                message.Content = new StringContent(serializedBodyContent);
                message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }
            return message;
        }

        public static async Task<LoginResponse> GetMachineUserSignatureKeyAsync()
        {
            // Addresses the login endpoint by GlobalSettings.MachineId, so no credentials are
            // sent. MachineLoginAsync is the caller and catches what this throws.
            string serverUrl = $"{Api.BaseUrl}/login/{GlobalSettings.MachineId}";
            var result = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, serverUrl));
            // Throws HttpRequestException on a non-success status instead of returning null.
            result.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<LoginResponse>(await result.Content.ReadAsStringAsync());
        }

        public static async Task<LoginResponse> GetLoginResponseAsync(string username, string password)
        {
            // Credentials go in a JSON POST body, not the URL. On a non-success status,
            // EnsureSuccessStatusCode below throws to UserLoginAsync.
            LoginRequest request = new LoginRequest() { UserName = username, Password = password };
            string serverUrl = $"{Api.BaseUrl}/login";
            var result = await client.SendAsync(CreateSignedMessage(HttpMethod.Post, serverUrl, JsonConvert.SerializeObject(request)));
            result.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<LoginResponse>(await result.Content.ReadAsStringAsync());
        }

        public static async Task<bool> UserLoginAsync(string username, string password)
        {
            bool isSuccess = false;
            try
            {
                var response = await GetLoginResponseAsync(username, password);
                // The null check covers a body that deserializes to null, such as the literal JSON
                // null. HTTP errors already threw above.
                if (response != null)
                {
                    // Stores the new key and GUID before claiming, so the claim request below is
                    // built with the GUID just received.
                    GlobalSettings.SignatureKey = response.SignatureKey;
                    GlobalSettings.SignatureGuid = response.SignatureGuid;
                    // The claim's boolean result is not checked, so the login reports success even
                    // when the claim call fails and logs.
                    await ClaimCurrentComputerAsync();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while logging in", ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Returns the server's ExceptionResponse body even when the status is an error. It returns
        /// null only when sending, reading or deserializing fails.
        /// </summary>
        public static async Task<ExceptionResponse> RegisterAsync(string username, string password, string subscriptionKey = null)
        {
            ExceptionResponse registerResponse = null;
            try
            {
                // A null subscription key is sent as an empty string, so the JSON always contains
                // the field.
                RegisterRequest request = new RegisterRequest() { UserName = username, Password = password, SubscriptionKey = subscriptionKey ?? string.Empty };
                string serializedRequest = JsonConvert.SerializeObject(request);
                string serverUrl = $"{Api.BaseUrl}/register";
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Post, serverUrl, serializedRequest));
                string content = await response.Content.ReadAsStringAsync();
                // The body is parsed before EnsureSuccessStatusCode. An error status then throws
                // into the catch with registerResponse already holding the server's error payload.
                registerResponse = JsonConvert.DeserializeObject<ExceptionResponse>(content);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while registering user", ex);
            }
            return registerResponse;
        }

        public static async Task<bool> MachineLoginAsync()
        {
            bool isSuccess = false;
            try
            {
                var response = await GetMachineUserSignatureKeyAsync();
                if (response != null)
                {
                    // Same sequence as UserLoginAsync: store the machine's key and GUID, then
                    // claim the computer, ignoring the claim's own result.
                    GlobalSettings.SignatureKey = response.SignatureKey;
                    GlobalSettings.SignatureGuid = response.SignatureGuid;
                    await ClaimCurrentComputerAsync();
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while logging in", ex);
            }
            return isSuccess;
        }

        /// <summary>
        /// Only reports whether the server accepted the logout. It does not clear IsLoggedIn,
        /// userInfo or the key and GUID stored in GlobalSettings.
        /// </summary>
        public static async Task<bool> LogoutAsync()
        {
            bool isSuccess = false;
            try
            {
                string serverUrl = $"{Api.BaseUrl}/logout";
                var result = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, serverUrl));
                result.EnsureSuccessStatusCode();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while logging out user", ex);
            }
            return isSuccess;
        }

        public static async Task<bool> ClaimCurrentComputerAsync()
        {
            bool isSuccess = false;
            try
            {
                string machineId = GlobalSettings.MachineId;
                // Claims the computer identified by GlobalSettings.MachineId for whoever signed
                // the request. Both login methods call this right after storing new credentials.
                string url = $"{Api.BaseUrl}/computer/{machineId}/claim";
                var result = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, url));
                result.EnsureSuccessStatusCode();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while claiming current computer", ex);
            }
            return isSuccess;
        }

        public static async Task<bool> NotifyUnattendedEnabledAsync(string remoteSupportId, bool isEnabled)
        {
            bool isSuccess = false;
            try
            {
                // string.Format writes the bool as "True" or "False". The id is inserted as given,
                // without URL encoding.
                string url = string.Format("{0}/computer/{1}/notifyunattendedenabled?isenabled={2}", Api.BaseUrl, remoteSupportId, isEnabled);
                var result = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, url));
                result.EnsureSuccessStatusCode();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while notifying unattended computer status", ex);
            }
            return isSuccess;
        }

        public static async Task<GetComputerResponse> GetComputerRelayAsync(string remoteSupportId)
        {
            GetComputerResponse getComputerResponse = null;
            try
            {
                string url = $"{Api.BaseUrl}/computer/{remoteSupportId}/relay";
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, url));
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                getComputerResponse = JsonConvert.DeserializeObject<GetComputerResponse>(content);
            }
            catch (Exception ex)
            {
                log.Error("An error occurred getting computer relay", ex);
            }
            return getComputerResponse;
        }

        public static async Task<GetComputerResponse> GetCurrentComputerAsync()
        {
            GetComputerResponse responseComputer = null;
            try
            {
                string url = $"{Api.BaseUrl}/computer/{GlobalSettings.MachineId}";
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, url));
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                responseComputer = JsonConvert.DeserializeObject<GetComputerResponse>(content);
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while retrieving current computer", ex);
            }
            return responseComputer;
        }

        public static async Task<List<AccountComputerResponse>> GetUserComputersAsync()
        {
            IEnumerable<AccountComputerResponse> userComputers = null;
            try
            {
                string url = $"{Api.BaseUrl}/usercomputers";
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, url));
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                userComputers = JsonConvert.DeserializeObject<IEnumerable<AccountComputerResponse>>(content);
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while retrieving current computer", ex);
            }
            // The null-conditional keeps a failed request as null rather than an empty list, so
            // callers can tell a failure from an account with no computers.
            return userComputers?.ToList();
        }

        public static async Task<bool> DeleteUserComputerAsync(int userComputerId)
        {
            bool isSuccess = false;
            try
            {
                // Sent as an HTTP DELETE with the id in the path and no body, so only the method,
                // URI and timestamp go into the signature.
                string url = $"{Api.BaseUrl}/usercomputer/{userComputerId}";
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Delete, url));
                response.EnsureSuccessStatusCode();
                isSuccess = true;
            }
            catch (Exception ex)
            {
                isSuccess = false;
                log.Error("An error occurred while deleting computer computer", ex);
            }
            return isSuccess;
        }

        public static async Task<AccountComputerResponse> AddOrEditUserComputerAsync(AccountComputerResponse accountComputerResponse)
        {
            AccountComputerResponse result = null;
            try
            {
                string serverUrl = $"{Api.BaseUrl}/usercomputer";
                // The same AccountComputerResponse type is used for the request and for the
                // server's reply. The returned object, not the argument, reflects what the server
                // saved.
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Post, serverUrl, JsonConvert.SerializeObject(accountComputerResponse)));
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                result = JsonConvert.DeserializeObject<AccountComputerResponse>(content);
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while adding computer", ex);
            }
            return result;
        }

        /// <summary>
        /// Fetches the current user's info. On 401 it logs in as the machine and retries once with
        /// the newly stored key. An error status on the final response throws into the catch below,
        /// leaving userInfo and IsLoggedIn unchanged.
        /// </summary>
        public static async Task RefreshUserInfoAsync()
        {
            try
            {
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, $"{Api.BaseUrl}/userinfo"));
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    bool success = await MachineLoginAsync();
                    if (!success)
                    {
                        log.Error("Cannot log in as a machine user");
                        // Returns without reaching the catch, so userInfo and IsLoggedIn keep
                        // their previous values and nothing is thrown to the caller.
                        return;
                    }
                    // A new message is required because the first one has already been sent.
                    // Building it after MachineLoginAsync also signs it with the GUID that login
                    // just stored.
                    response = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, $"{Api.BaseUrl}/userinfo"));
                }
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                userInfo = JsonConvert.DeserializeObject<ClientUserInfoResponse>(content);
                IsLoggedIn = true;
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while getting current user info", ex);
            }
        }

        public static async Task<bool> ChangeUserInfoAsync(ClientUserInfoResponse clientUserInfoResponse)
        {
            try
            {
                // Posts the edited info and replaces userInfo with the server's reply rather than
                // the argument. On failure, userInfo keeps its previous value.
                string json = JsonConvert.SerializeObject(clientUserInfoResponse);
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Post, $"{Api.BaseUrl}/userinfo", json));
                response.EnsureSuccessStatusCode();
                string result = await response.Content.ReadAsStringAsync();
                userInfo = JsonConvert.DeserializeObject<ClientUserInfoResponse>(result);
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while getting current user info", ex);
                return false;
            }
            return true;
        }

        public static async Task<SumUpReportResponse> GetSumUpReport(string reportName, DateTime? fromDate = null, DateTime? toDate = null)
        {
            SumUpReportResponse result = null;
            try
            {
                string url = $"{Api.BaseUrl}/report/{reportName}";
                // Date filters are attached only for the report named exactly "custom", compared
                // case-sensitively. Every other name ignores fromDate and toDate.
                if ("custom".Equals(reportName))
                {
                    // ParseQueryString(string.Empty) gives an empty collection whose ToString
                    // URL-encodes the pairs and joins them with "&", for example "from=1&to=2".
                    NameValueCollection queryParameters = HttpUtility.ParseQueryString(string.Empty);
                    if (fromDate != null)
                    {
                        // Dates travel as DateTime.Ticks, counted in 100-nanosecond units with no
                        // time zone conversion; DateTime.MinValue.AddDays(1) gives "864000000000".
                        queryParameters.Add("from", fromDate.Value.Ticks.ToString());
                    }
                    if (toDate != null)
                    {
                        queryParameters.Add("to", toDate.Value.Ticks.ToString());
                    }
                    // The count check keeps a bare "?" off the URL when neither date is given.
                    if (queryParameters.Count > 0)
                    {
                        url += "?" + queryParameters.ToString();
                    }
                }
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, url));
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                result = JsonConvert.DeserializeObject<SumUpReportResponse>(content);
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while getting sum up report", ex);
            }
            return result;
        }

        public static async Task<List<DetailedSession>> GetReport(DateTime? fromDate = null, DateTime? toDate = null)
        {
            List<DetailedSession> result = null;
            try
            {
                string url = $"{Api.BaseUrl}/report";
                // Unlike GetSumUpReport, the from and to filters are applied whenever given. The
                // same tick encoding is used, and when neither date is set the URL has no query
                // string.
                NameValueCollection queryParameters = HttpUtility.ParseQueryString(string.Empty);
                if (fromDate != null)
                {
                    queryParameters.Add("from", fromDate.Value.Ticks.ToString());
                }
                if (toDate != null)
                {
                    queryParameters.Add("to", toDate.Value.Ticks.ToString());
                }
                if (queryParameters.Count > 0)
                {
                    url += "?" + queryParameters.ToString();
                }
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, url));
                response.EnsureSuccessStatusCode();
                string content = await response.Content.ReadAsStringAsync();
                // Returns null on any failure and a possibly empty list on success.
                result = JsonConvert.DeserializeObject<List<DetailedSession>>(content);
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while getting sum up report", ex);
            }
            return result;
        }

        /// <summary>
        /// The comment defaults to an empty string, so calling without one sends an empty comment
        /// to the session's report entry.
        /// </summary>
        public static async Task<bool> ChangeSessionComment(int sessionId, string comment = "")
        {
            try
            {
                string url = $"{Api.BaseUrl}/report/{sessionId}";
                ChangeSessionCommentRequest request = new ChangeSessionCommentRequest() { Comment = comment };
                string requestJson = JsonConvert.SerializeObject(request);
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Post, url, requestJson));
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                log.Error($"An error occurred while changing session [id: {sessionId}] comment", ex);
                return false;
            }
            return true;
        }

        public static async Task<ExceptionResponse> CreateResetPasswordToken(string username)
        {
            ExceptionResponse exceptionResponse = null;
            try
            {
                // The username is URL-encoded because it is placed in the query string.
                string url = $"{Api.BaseUrl}/resetpassword?username={HttpUtility.UrlEncode(username)}";
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Get, url));
                string content = await response.Content.ReadAsStringAsync();
                // As in RegisterAsync, the body is parsed before the status check, so an error
                // status still returns the server's payload after the catch logs it.
                exceptionResponse = JsonConvert.DeserializeObject<ExceptionResponse>(content);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                log.Error($"An error occurred while trying to create a reset password token [for username: {username}]", ex);
            }
            return exceptionResponse;
        }

        public static async Task<ExceptionResponse> ResetPassword(string password, string token)
        {
            ExceptionResponse exceptionResponse = null;
            try
            {
                string url = $"{Api.BaseUrl}/resetpassword";
                // The token and new password are sent in the signed JSON body. The caller gets
                // back whatever ExceptionResponse the server returned, or null if sending or
                // parsing failed.
                ResetPasswordRequest request = new ResetPasswordRequest() { Token = token, Password = password };
                string json = JsonConvert.SerializeObject(request);
                var response = await client.SendAsync(CreateSignedMessage(HttpMethod.Post, url, json));
                string content = await response.Content.ReadAsStringAsync();
                exceptionResponse = JsonConvert.DeserializeObject<ExceptionResponse>(content);
                response.EnsureSuccessStatusCode();
            }
            catch (Exception ex)
            {
                log.Error("An error occurred while trying to reset password using token", ex);
            }
            return exceptionResponse;
        }
    }
}
