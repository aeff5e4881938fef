// Stand-in for the Azure Mobile Apps client, written for this app: a server table, used by push to
// send one queued operation (POST insert, PATCH update, DELETE delete; If-Match carries the version).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// This interface offers only the three JObject write calls that push uses, while the real
    /// IMobileServiceTable also has reads, lookups and queries.
    /// </summary>
    public interface IMobileServiceTable
    {
        Task<JToken> InsertAsync(JObject instance);
        Task<JToken> UpdateAsync(JObject instance);
        Task<JToken> DeleteAsync(JObject instance);
    }

    internal class MobileServiceTable : IMobileServiceTable
    {
        private static readonly string[] SystemProperties = { "createdAt", "updatedAt", "version", "deleted" };
        private readonly MobileServiceClient _client;
        private readonly string _name;

        public MobileServiceTable(string name, MobileServiceClient client)
        {
            _name = name;
            _client = client;
        }

        public Task<JToken> InsertAsync(JObject instance)
        {
            return InsertAsync(instance, CancellationToken.None);
        }

        public Task<JToken> UpdateAsync(JObject instance)
        {
            return UpdateAsync(instance, CancellationToken.None);
        }

        public Task<JToken> DeleteAsync(JObject instance)
        {
            return DeleteAsync(instance, CancellationToken.None);
        }

        internal Task<JToken> InsertAsync(JObject instance, CancellationToken cancellationToken)
        {
            return _client.SendAsync(HttpMethod.Post, "/tables/" + _name, WithoutSystemProperties(instance), null, cancellationToken);
        }

        internal Task<JToken> UpdateAsync(JObject instance, CancellationToken cancellationToken)
        {
            return _client.SendAsync(new HttpMethod("PATCH"), ItemUri(instance), WithoutSystemProperties(instance), IfMatch(instance), cancellationToken);
        }

        internal Task<JToken> DeleteAsync(JObject instance, CancellationToken cancellationToken)
        {
            return _client.SendAsync(HttpMethod.Delete, ItemUri(instance), null, IfMatch(instance), cancellationToken);
        }

        private string ItemUri(JObject instance)
        {
            return "/tables/" + _name + "/" + Uri.EscapeDataString(MobileServiceSerializer.GetId(instance));
        }

        private static string IfMatch(JObject instance)
        {
            string version = (string)instance["version"];
            return string.IsNullOrEmpty(version) ? null : "\"" + version + "\"";
        }

        private static JObject WithoutSystemProperties(JObject instance)
        {
            var body = (JObject)instance.DeepClone();
            foreach (string name in SystemProperties)
                body.Remove(name);
            return body;
        }
    }
}
