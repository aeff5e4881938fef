// Stand-in for the Azure Mobile Apps client, written for this app: the client with its HttpClient,
// login, custom API calls and the offline sync context (wire contract: ZUMO-API-VERSION 2.0.0,
// X-ZUMO-AUTH after login, /.auth/login/aad, /api/{name}, /tables/{name}).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// Each call goes out as one HTTP request through a single HttpClient. LoginAsync ignores its
    /// provider argument and always posts to the Azure AD login path, while the real client builds
    /// the login path from the provider it is given.
    /// </summary>
    public class MobileServiceClient
    {
        private readonly string _baseUrl;
        private readonly HttpClient _http = new HttpClient();
        private readonly MobileServiceSyncContext _syncContext;

        public MobileServiceClient(string mobileAppUri)
        {
            _baseUrl = mobileAppUri.TrimEnd('/');
            _http.DefaultRequestHeaders.Add("ZUMO-API-VERSION", "2.0.0");
            _syncContext = new MobileServiceSyncContext(this);
        }

        public MobileServiceUser CurrentUser { get; set; }

        public IMobileServiceSyncContext SyncContext => _syncContext;

        public IMobileServiceSyncTable<T> GetSyncTable<T>()
        {
            return new MobileServiceSyncTable<T>(_syncContext);
        }

        /// <summary>
        /// Exchanges the identity provider's token for a backend token; only Azure AD ("aad") exists here.
        /// </summary>
        public async Task<MobileServiceUser> LoginAsync(MobileServiceAuthenticationProvider provider, JObject token)
        {
            var result = (JObject)await SendAsync(HttpMethod.Post, "/.auth/login/aad", token, null, CancellationToken.None);
            CurrentUser = new MobileServiceUser((string)result["user"]?["userId"])
            {
                MobileServiceAuthenticationToken = (string)result["authenticationToken"]
            };
            return CurrentUser;
        }

        public Task LogoutAsync()
        {
            CurrentUser = null;
            return Task.CompletedTask;
        }

        public Task<JToken> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default)
        {
            string query = parameters == null || parameters.Count == 0
                ? ""
                : "?" + string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
            return SendAsync(method, "/api/" + apiName + query, null, null, cancellationToken);
        }

        public async Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters, CancellationToken cancellationToken = default)
        {
            var result = await InvokeApiAsync(apiName, method, parameters, cancellationToken);
            return result == null ? default : result.ToObject<T>(MobileServiceSerializer.Serializer);
        }

        /// <summary>
        /// Sends one request and returns the answer's JSON (null when empty). A non-2xx answer throws
        /// MobileServiceInvalidOperationException; network failures come out as HttpRequestException.
        /// </summary>
        internal async Task<JToken> SendAsync(HttpMethod method, string relativeUri, JToken body, string ifMatch, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(method, _baseUrl + relativeUri);
            if (CurrentUser?.MobileServiceAuthenticationToken != null)
                request.Headers.Add("X-ZUMO-AUTH", CurrentUser.MobileServiceAuthenticationToken);
            if (ifMatch != null)
                request.Headers.TryAddWithoutValidation("If-Match", ifMatch);
            if (body != null)
                request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");

            var response = await _http.SendAsync(request, cancellationToken);
            string content = response.Content == null ? "" : await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                string message = null;
                try
                {
                    message = (string)(MobileServiceSerializer.Parse(content) as JObject)?["message"];
                }
                catch (JsonException)
                {
                }
                throw new MobileServiceInvalidOperationException(
                    message ?? "The request could not be completed.  (" + response.ReasonPhrase + ")", request, response);
            }
            return string.IsNullOrWhiteSpace(content) ? null : MobileServiceSerializer.Parse(content);
        }
    }
}
