// Stand-in for the company backend (Azure Mobile Apps server with custom APIs), written for this app:
// the custom APIs /api/{Name} the app calls during a sync.
using System.Text.Json.Nodes;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Sas;

namespace Server
{
    public static class CustomApis
    {
        public const string ContainerName = "belegdokumente";
        // Azurite's documented well-known development account and key.
        const string AccountName = "devstoreaccount1";
        const string AccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        public static async Task<IResult> Invoke(BackendStore store, string name, HttpContext context)
        {
            var user = (JsonObject)context.Items["user"];
            var query = context.Request.Query;
            switch (name.ToLowerInvariant())
            {
                case "lastbelegmove":
                    return Results.Json(BackendStore.FormatDate(store.LastBelegMove));
                case "stammsync":
                    return Results.Json(BackendStore.FormatDate(store.StammSync));
                case "mobilesettings":
                    var settings = new JsonArray();
                    foreach (var setting in store.MobileSettings)
                        settings.Add(new JsonObject { ["Name"] = BackendStore.Str(setting, "Name"), ["Value"] = BackendStore.Str(setting, "Value") });
                    return Results.Json(settings);
                case "sastoken":
                    try
                    {
                        return Results.Json(await SasToken());
                    }
                    catch (Exception e)
                    {
                        return BackendServer.Error(500, "Blob storage not reachable: " + e.Message);
                    }
                case "belegnotification":
                    string id = query["id"];
                    var beleg = store.GetVisible("Beleg", id, user);
                    if (beleg == null) return BackendServer.Error(404, "Unknown order");
                    store.AddNotified(id);
                    return Results.Json(new JsonObject { ["id"] = id });
                case "mobilesynclog":
                    var call = query.ToDictionary(q => q.Key, q => q.Value.ToString());
                    call["user"] = BackendStore.Str(user, "id");
                    store.AddSyncLog(call);
                    return Results.Json(new JsonObject());
                default:
                    return BackendServer.Error(404, "Unknown API " + name);
            }
        }

        // A container URL with a SAS for the blob endpoint of the Azurite emulator.
        static async Task<JsonObject> SasToken()
        {
            string endpoint = Environment.GetEnvironmentVariable("PELTANIX_BLOB_ENDPOINT") ?? "http://127.0.0.1:10000/devstoreaccount1";
            var container = new BlobContainerClient(new Uri(endpoint.TrimEnd('/') + "/" + ContainerName), new StorageSharedKeyCredential(AccountName, AccountKey),
                new BlobClientOptions { Retry = { MaxRetries = 0 } });
            await container.CreateIfNotExistsAsync();
            var permissions = BlobContainerSasPermissions.Read | BlobContainerSasPermissions.Create | BlobContainerSasPermissions.Write | BlobContainerSasPermissions.List;
            var sas = container.GenerateSasUri(permissions, DateTimeOffset.UtcNow.AddHours(4));
            return new JsonObject { ["Token"] = sas.ToString(), ["Container"] = ContainerName };
        }
    }
}
