using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace peltanix
{
    public class SyncHandler : IMobileServiceSyncHandler
    {
        private MobileServiceClient client;
        private const string LOCAL_VERSION = "Use local version";
        private const string SERVER_VERSION = "Use server version";

        public SyncHandler(MobileServiceClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Nothing is done after a push; the method returns a completed task.
        /// </summary>
        public virtual Task OnPushCompleteAsync(MobileServicePushCompletionResult result)
        {
            return Task.FromResult(0);
        }

        /// <summary>
        /// Every queued operation is sent through the table's InsertAsync, UpdateAsync or DeleteAsync,
        /// as its kind says, with its item, and a result that is not a JObject comes back as null.
        /// Exceptions propagate to the push.
        /// </summary>
        public virtual async Task<JObject> ExecuteTableOperationAsync(IMobileServiceTableOperation operation)
        {
            async Task<JObject> task() => await (operation.Kind == MobileServiceTableOperationKind.Insert ? operation.Table.InsertAsync(operation.Item) : operation.Kind == MobileServiceTableOperationKind.Delete ? operation.Table.DeleteAsync(operation.Item) : operation.Table.UpdateAsync(operation.Item)) as JObject;

            return await task();
             
        }
    }
}
