// Stand-in for the company backend (Azure Mobile Apps server with custom APIs), written for this app:
// an ASP.NET Core minimal API on loopback with the login, the table endpoints of the Azure Mobile Apps
// v2 protocol (scoped to the logged-in user), the custom APIs and the weather/distance replacements.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace Server
{
    public static class BackendServer
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>Builds the server; the store is app.Services.GetRequiredService&lt;BackendStore&gt;().</summary>
        public static WebApplication Build(string[] args, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var store = new BackendStore(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();

            // /tables and /api need a token from the login.
            app.Use(async (context, next) =>
            {
                if (context.Request.Path.StartsWithSegments("/tables") || context.Request.Path.StartsWithSegments("/api"))
                {
                    var user = store.UserForToken(context.Request.Headers["X-ZUMO-AUTH"]);
                    if (user == null)
                    {
                        await Error(401, "Not logged in").ExecuteAsync(context);
                        return;
                    }
                    context.Items["user"] = user;
                }
                await next();
            });

            // (HttpRequest, not a lone HttpContext parameter, or the lambda is taken as a RequestDelegate and its result dropped.)
            app.MapPost("/.auth/login/aad", async (HttpRequest request) => Login(store, await ReadObject(request.HttpContext)));
            app.MapGet("/tables/{table}", (string table, HttpContext context) => GetTable(store, table, context));
            app.MapGet("/tables/{table}/{id}", (string table, string id, HttpContext context) => GetItem(store, table, id, context));
            app.MapPost("/tables/{table}", async (string table, HttpContext context) => Insert(store, table, context, await ReadObject(context)));
            app.MapPatch("/tables/{table}/{id}", async (string table, string id, HttpContext context) => Update(store, table, id, context, await ReadObject(context)));
            app.MapDelete("/tables/{table}/{id}", (string table, string id, HttpContext context) => Delete(store, table, id, context));
            app.MapMethods("/api/{name}", new[] { "GET", "POST" }, (string name, HttpContext context) => CustomApis.Invoke(store, name, context));
            WeatherAndMaps.Map(app, store);
            return app;
        }

        public static IResult Error(int status, string message)
        {
            return Results.Json(new JsonObject { ["message"] = message }, statusCode: status);
        }

        static async Task<JsonObject> ReadObject(HttpContext context)
        {
            string body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
            try
            {
                return JsonNode.Parse(body, BackendStore.NodeOptions) as JsonObject;
            }
            catch (Exception)
            {
                return null;
            }
        }

        static JsonObject User(HttpContext context)
        {
            return (JsonObject)context.Items["user"];
        }

        // The id token is a JWT (may be unsigned); its payload's oid names the account. Every account
        // is signed in, also one without a Benutzer row.
        static IResult Login(BackendStore store, JsonObject body)
        {
            string oid = null;
            try
            {
                // Unlike App Service authentication, the token is only decoded here, not
                // validated: its signature, issuer and expiry are not checked, and any payload
                // that holds an oid signs in.
                string payload = BackendStore.Str(body, "access_token").Split('.')[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                oid = BackendStore.Str(JsonNode.Parse(Convert.FromBase64String(payload)).AsObject(), "oid");
            }
            catch (Exception)
            {
            }
            if (oid == null)
                return Error(401, "Unknown user");
            return Results.Json(new JsonObject
            {
                ["authenticationToken"] = store.NewToken(oid),
                ["user"] = new JsonObject { ["userId"] = "sid:" + oid }
            });
        }

        static readonly Regex UpdatedAtFilter = new Regex(@"updatedAt\s+ge\s+datetimeoffset'([^']+)'");

        static IResult GetTable(BackendStore store, string table, HttpContext context)
        {
            if (!store.HasTable(table)) return Error(404, "Unknown table");
            var query = context.Request.Query;
            IEnumerable<JsonObject> rows = store.Visible(table, User(context));
            if (query["__includeDeleted"] != "true")
                rows = rows.Where(r => !BackendStore.IsDeleted(r));
            string filter = query["$filter"];
            if (!string.IsNullOrEmpty(filter))
            {
                var m = UpdatedAtFilter.Match(filter);
                // Unlike the Azure Mobile Apps server, which accepts general OData filters, this
                // stub understands only an updatedAt ge datetimeoffset comparison and answers 400
                // to any other filter.
                if (!m.Success) return Error(400, "Unsupported $filter");
                // A '+' of an offset that was not URL-encoded arrives as a space.
                var since = DateTimeOffset.Parse(m.Groups[1].Value.Replace(' ', '+'), CultureInfo.InvariantCulture);
                rows = rows.Where(r => DateTimeOffset.Parse(BackendStore.Str(r, "updatedAt"), CultureInfo.InvariantCulture) >= since);
            }
            // Unlike on the Azure Mobile Apps server, $orderby and $select are ignored here, so
            // rows come in the store's order with all their columns.
            if (int.TryParse(query["$skip"], out int skip)) rows = rows.Skip(skip);
            if (int.TryParse(query["$top"], out int top)) rows = rows.Take(top);
            return Results.Json(new JsonArray(rows.ToArray<JsonNode>()));
        }

        static IResult GetItem(BackendStore store, string table, string id, HttpContext context)
        {
            if (!store.HasTable(table)) return Error(404, "Unknown table");
            var row = store.GetVisible(table, id, User(context));
            if (row == null || (BackendStore.IsDeleted(row) && context.Request.Query["__includeDeleted"] != "true"))
                return Error(404, "Not found");
            return Results.Json(row);
        }

        static IResult Insert(BackendStore store, string table, HttpContext context, JsonObject item)
        {
            if (!store.HasTable(table)) return Error(404, "Unknown table");
            if (item == null) return Error(400, "Body must be a JSON object");
            // A new order is accepted; a row of an order that belongs to another user is not.
            if (!string.Equals(table, "Beleg", StringComparison.OrdinalIgnoreCase) && store.IsOtherUsersOrder(table, item, User(context)))
                return Error(410, "The order is assigned to another user");
            var stored = store.Insert(table, item);
            if (stored == null)
                return Results.Json(store.Get(table, BackendStore.Str(item, "id")), statusCode: 409);
            return Results.Json(stored, statusCode: 201);
        }

        // Common checks of PATCH and DELETE; null when the write may go ahead.
        static IResult CheckWrite(BackendStore store, string table, string id, HttpContext context, JsonObject item)
        {
            if (!store.HasTable(table)) return Error(404, "Unknown table");
            var existing = store.Get(table, id);
            if (existing == null || BackendStore.IsDeleted(existing)) return Error(404, "Not found");
            var user = User(context);
            if (store.IsOtherUsersOrder(table, existing, user) || (item != null && store.IsOtherUsersOrder(table, item, user)))
                return Error(410, "The order is assigned to another user");
            string ifMatch = context.Request.Headers.IfMatch;
            if (!string.IsNullOrEmpty(ifMatch) && ifMatch.Replace("W/", "").Trim('"') != BackendStore.Str(existing, "version"))
                return Results.Json(existing, statusCode: 412);
            return null;
        }

        static IResult Update(BackendStore store, string table, string id, HttpContext context, JsonObject item)
        {
            if (item == null) return Error(400, "Body must be a JSON object");
            return CheckWrite(store, table, id, context, item) ?? Results.Json(store.Update(table, id, item));
        }

        static IResult Delete(BackendStore store, string table, string id, HttpContext context)
        {
            return CheckWrite(store, table, id, context, null) ?? Results.Json(store.Delete(table, id));
        }
    }
}
