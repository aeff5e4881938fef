// Stand-in for the Azure Mobile Apps client, written for this app: the types of a push (queued
// operation, handler, result, status, per-operation error with its ways of resolving it).
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public enum MobileServiceTableOperationKind
    {
        Insert,
        Update,
        Delete
    }

    public enum MobileServicePushStatus
    {
        Complete,
        CancelledByNetworkError,
        CancelledByAuthenticationError
    }

    public interface IMobileServiceTableOperation
    {
        IMobileServiceTable Table { get; }
        MobileServiceTableOperationKind Kind { get; }
        JObject Item { get; }
    }

    public interface IMobileServiceSyncHandler
    {
        Task<JObject> ExecuteTableOperationAsync(IMobileServiceTableOperation operation);
        Task OnPushCompleteAsync(MobileServicePushCompletionResult result);
    }

    public class MobileServicePushCompletionResult
    {
        internal MobileServicePushCompletionResult(MobileServicePushStatus status, List<MobileServiceTableOperationError> errors)
        {
            Status = status;
            Errors = errors;
        }

        public MobileServicePushStatus Status { get; }
        public List<MobileServiceTableOperationError> Errors { get; }
    }

    /// <summary>
    /// Raised by the real client's event manager after a local store write; nothing raises it here.
    /// </summary>
    public class StoreOperationCompletedEvent
    {
    }

    internal class MobileServiceTableOperation : IMobileServiceTableOperation
    {
        public long Sequence { get; set; }
        public string TableName { get; set; }
        public string ItemId { get; set; }
        public IMobileServiceTable Table { get; set; }
        public MobileServiceTableOperationKind Kind { get; set; }
        public JObject Item { get; set; }
    }

    /// <summary>
    /// One operation the server refused. The operation stays queued until one of the three methods resolves it.
    /// </summary>
    public class MobileServiceTableOperationError
    {
        private readonly MobileServiceSyncContext _context;
        private readonly MobileServiceTableOperation _operation;

        internal MobileServiceTableOperationError(MobileServiceSyncContext context, MobileServiceTableOperation operation, HttpStatusCode? status, JObject result)
        {
            _context = context;
            _operation = operation;
            Status = status;
            Result = result;
        }

        public HttpStatusCode? Status { get; }
        public string TableName => _operation.TableName;
        public MobileServiceTableOperationKind OperationKind => _operation.Kind;
        /// <summary>The local item (client property names).</summary>
        public JObject Item => _operation.Item;
        /// <summary>The server's item from a 409/412 answer (server property names), else null.</summary>
        public JObject Result { get; }

        /// <summary>Drops the operation and deletes the local row.</summary>
        public Task CancelAndDiscardItemAsync()
        {
            _context.CancelOperation(_operation, null);
            return Task.CompletedTask;
        }

        /// <summary>Drops the operation and writes the given item locally.</summary>
        public Task CancelAndUpdateItemAsync(JObject item)
        {
            _context.CancelOperation(_operation, item);
            return Task.CompletedTask;
        }

        /// <summary>Replaces the queued operation's item (and the local row); the operation stays queued.</summary>
        public Task UpdateOperationAsync(JObject item)
        {
            _context.UpdateOperation(_operation, item);
            return Task.CompletedTask;
        }
    }
}
