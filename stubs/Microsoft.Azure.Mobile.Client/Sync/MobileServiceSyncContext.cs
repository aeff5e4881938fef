// Stand-in for the Azure Mobile Apps client, written for this app: the offline sync context. It owns
// the local store, keeps the operation queue (collapsing operations on the same item), pushes the
// queue in order and pulls server pages into the store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.SQLiteStore;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    /// <summary>
    /// This interface offers only the pending count, initialization and a push without options; the
    /// real sync context also exposes its store, its handler and whether it is initialized.
    /// </summary>
    public interface IMobileServiceSyncContext
    {
        long PendingOperations { get; }
        Task InitializeAsync(MobileServiceSQLiteStore store);
        Task InitializeAsync(MobileServiceSQLiteStore store, IMobileServiceSyncHandler handler);
        Task PushAsync(CancellationToken cancellationToken = default);
    }

    internal class MobileServiceSyncContext : IMobileServiceSyncContext
    {
        private const int PageSize = 50;
        private readonly MobileServiceClient _client;
        private MobileServiceSQLiteStore _store;
        private IMobileServiceSyncHandler _handler;

        public MobileServiceSyncContext(MobileServiceClient client)
        {
            _client = client;
        }

        private MobileServiceSQLiteStore Store => _store ?? throw new InvalidOperationException("SyncContext is not yet initialized.");

        public long PendingOperations
        {
            get
            {
                if (_store == null)
                    return 0;
                lock (_store)
                    return _store.CountOperations(null);
            }
        }

        public Task InitializeAsync(MobileServiceSQLiteStore store)
        {
            return InitializeAsync(store, null);
        }

        public Task InitializeAsync(MobileServiceSQLiteStore store, IMobileServiceSyncHandler handler)
        {
            store.Open();
            if (_store != null && _store != store)
            {
                lock (_store)
                    _store.Close();
            }
            _store = store;
            _handler = handler;
            return Task.CompletedTask;
        }

        internal List<JObject> ReadAll(string table)
        {
            lock (Store)
                return _store.ReadAll(table);
        }

        internal JObject Lookup(string table, string id)
        {
            lock (Store)
                return _store.Lookup(table, id);
        }

        /// <summary>
        /// Changes the local row and queues the operation. Operations on an item that already has one
        /// queued collapse: insert+update = insert, insert+delete = nothing, update+update = update,
        /// update+delete = delete; any other pair is refused.
        /// </summary>
        internal void Write(string table, MobileServiceTableOperationKind kind, JObject item)
        {
            string id = MobileServiceSerializer.GetId(item);
            lock (Store)
            {
                var existing = _store.GetOperation(table, id);
                if (kind == MobileServiceTableOperationKind.Insert && (existing != null || _store.Lookup(table, id) != null))
                    throw new InvalidOperationException("An item with id '" + id + "' already exists in table '" + table + "'.");
                if (existing != null && (existing.Kind == MobileServiceTableOperationKind.Delete || kind == MobileServiceTableOperationKind.Insert))
                    throw new InvalidOperationException("A " + existing.Kind.ToString().ToLowerInvariant() + " operation on item '" + id + "' is already in the queue.");

                if (kind == MobileServiceTableOperationKind.Delete)
                {
                    item = _store.Lookup(table, id) ?? item;
                    _store.Delete(table, id);
                }
                else
                {
                    _store.Upsert(table, id, item);
                }

                if (existing == null)
                    _store.AddOperation(table, id, kind, item);
                else if (existing.Kind == MobileServiceTableOperationKind.Insert && kind == MobileServiceTableOperationKind.Delete)
                    _store.DeleteOperation(existing.Sequence);
                else if (existing.Kind == MobileServiceTableOperationKind.Insert)
                    _store.UpdateOperation(existing.Sequence, MobileServiceTableOperationKind.Insert, item);
                else
                    _store.UpdateOperation(existing.Sequence, kind, item);
            }
        }

        /// <summary>
        /// Sends the queued operations in order. A refused operation stays queued and is reported as an
        /// error; an unreachable server (or a 401) stops the push. Any error throws MobileServicePushFailedException.
        /// </summary>
        public async Task PushAsync(CancellationToken cancellationToken = default)
        {
            List<MobileServiceTableOperation> operations;
            lock (Store)
                operations = _store.GetOperations();

            var errors = new List<MobileServiceTableOperationError>();
            var status = MobileServicePushStatus.Complete;
            Exception cause = null;
            foreach (var operation in operations)
            {
                cancellationToken.ThrowIfCancellationRequested();
                operation.Table = new MobileServiceTable(operation.TableName, _client);
                JObject result;
                try
                {
                    result = _handler != null
                        ? await _handler.ExecuteTableOperationAsync(operation)
                        : await ExecuteAsync(operation, cancellationToken);
                }
                catch (HttpRequestException e)
                {
                    status = MobileServicePushStatus.CancelledByNetworkError;
                    cause = e;
                    break;
                }
                catch (MobileServiceInvalidOperationException e)
                {
                    var code = e.Response.StatusCode;
                    if (code == HttpStatusCode.Unauthorized)
                    {
                        status = MobileServicePushStatus.CancelledByAuthenticationError;
                        cause = e;
                        break;
                    }
                    JObject serverItem = null;
                    if (code == HttpStatusCode.Conflict || code == HttpStatusCode.PreconditionFailed)
                        serverItem = MobileServiceSerializer.Parse(await e.Response.Content.ReadAsStringAsync()) as JObject;
                    errors.Add(new MobileServiceTableOperationError(this, operation, code, serverItem));
                    continue;
                }

                lock (Store)
                {
                    _store.DeleteOperation(operation.Sequence);
                    if (result != null && operation.Kind != MobileServiceTableOperationKind.Delete)
                        _store.Upsert(operation.TableName, operation.ItemId, Normalize(operation.TableName, result));
                }
            }

            var pushResult = new MobileServicePushCompletionResult(status, errors);
            if (_handler != null)
                await _handler.OnPushCompleteAsync(pushResult);
            if (status != MobileServicePushStatus.Complete || errors.Count > 0)
                throw new MobileServicePushFailedException(pushResult, cause);
        }

        private async Task<JObject> ExecuteAsync(MobileServiceTableOperation operation, CancellationToken cancellationToken)
        {
            var table = (MobileServiceTable)operation.Table;
            switch (operation.Kind)
            {
                case MobileServiceTableOperationKind.Insert:
                    return await table.InsertAsync(operation.Item, cancellationToken) as JObject;
                case MobileServiceTableOperationKind.Update:
                    return await table.UpdateAsync(operation.Item, cancellationToken) as JObject;
                default:
                    return await table.DeleteAsync(operation.Item, cancellationToken) as JObject;
            }
        }

        /// <summary>
        /// Pushes first if the table has pending operations, then reads the server's rows in pages of 50,
        /// ordered by updatedAt and starting at the query id's delta token. Rows with a pending operation
        /// are skipped, deleted rows are removed, the others are written; the token moves on after each page.
        /// </summary>
        internal async Task PullAsync(string table, string queryId, CancellationToken cancellationToken)
        {
            long pending;
            lock (Store)
                pending = _store.CountOperations(table);
            if (pending > 0)
                await PushAsync(cancellationToken);

            string deltaToken = null;
            if (queryId != null)
            {
                lock (Store)
                    deltaToken = _store.GetDeltaToken(table, queryId);
            }
            string filter = deltaToken == null
                ? ""
                : "$filter=" + Uri.EscapeDataString("(updatedAt ge datetimeoffset'" + deltaToken + "')") + "&";

            for (int skip = 0; ; skip += PageSize)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var page = (JArray)await _client.SendAsync(HttpMethod.Get,
                    "/tables/" + table + "?" + filter + "$orderby=updatedAt&$skip=" + skip + "&$top=" + PageSize + "&__includeDeleted=true",
                    null, null, cancellationToken);

                lock (Store)
                {
                    DateTimeOffset? maxUpdatedAt = null;
                    foreach (JObject item in page)
                    {
                        string id = MobileServiceSerializer.GetId(item);
                        var updatedAt = item.GetValue("updatedAt", StringComparison.OrdinalIgnoreCase);
                        if (updatedAt != null && updatedAt.Type != JTokenType.Null)
                        {
                            var value = DateTimeOffset.Parse(updatedAt.ToString(), CultureInfo.InvariantCulture);
                            if (maxUpdatedAt == null || value > maxUpdatedAt)
                                maxUpdatedAt = value;
                        }
                        if (_store.GetOperation(table, id) != null)
                            continue;
                        if ((bool?)item.GetValue("deleted", StringComparison.OrdinalIgnoreCase) == true)
                            _store.Delete(table, id);
                        else
                            _store.Upsert(table, id, Normalize(table, item));
                    }
                    if (queryId != null && maxUpdatedAt != null)
                        _store.SetDeltaToken(table, queryId, maxUpdatedAt.Value.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture));
                }

                if (page.Count < PageSize)
                    break;
            }
        }

        internal void Purge(string table, string queryId, List<string> ids)
        {
            lock (Store)
            {
                if (_store.CountOperations(table) > 0)
                    throw new InvalidOperationException("The table cannot be purged because it has pending operations.");
                foreach (string id in ids)
                    _store.Delete(table, id);
                if (queryId != null)
                    _store.DeleteDeltaToken(table, queryId);
            }
        }

        /// <summary>Drops a queued operation; with an item the local row becomes that item, without one it is deleted.</summary>
        internal void CancelOperation(MobileServiceTableOperation operation, JObject item)
        {
            lock (Store)
            {
                _store.DeleteOperation(operation.Sequence);
                if (item == null)
                    _store.Delete(operation.TableName, operation.ItemId);
                else
                    _store.Upsert(operation.TableName, operation.ItemId, Normalize(operation.TableName, item));
            }
        }

        internal void UpdateOperation(MobileServiceTableOperation operation, JObject item)
        {
            var normalized = Normalize(operation.TableName, item);
            lock (Store)
            {
                _store.UpdateOperation(operation.Sequence, operation.Kind, normalized);
                if (operation.Kind != MobileServiceTableOperationKind.Delete)
                    _store.Upsert(operation.TableName, operation.ItemId, normalized);
            }
            operation.Item = normalized;
        }

        private JObject Normalize(string table, JObject item)
        {
            return MobileServiceSerializer.Normalize(item, Store.GetTableType(table));
        }
    }
}
