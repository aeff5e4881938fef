/*
 * Calls the backend custom API "BelegNotification" with HTTP GET and the document id as the "id"
 * parameter. The response is ignored; errors and cancellation reach the awaiting caller.
 */
using Microsoft.WindowsAzure.MobileServices;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace peltanix
{
    public class NotificationHelper
    {
        public static async Task SendBelegNotification(string belegId, MobileServiceClient client, CancellationToken cancelToken)
        {
            var parameters = new Dictionary<string, string>
            {
                        {"id", belegId}
            };

            await client.InvokeApiAsync("BelegNotification", HttpMethod.Get, parameters, cancelToken);
        }
    }
}
