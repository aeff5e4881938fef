// Stand-in for the Azure Mobile Apps client, written for this app: a table of the local store; writes
// change the row and queue an operation, queries run over the local rows, pull and purge sync it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.Sync
{
    public interface IMobileServiceSyncTable<T>
    {
        IMobileServiceTableQuery<T> CreateQuery();
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector);
        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);
        Task<IEnumerable<T>> ToEnumerableAsync();
        Task<List<T>> ToListAsync();
        Task<T> LookupAsync(string id);
        Task InsertAsync(T instance);
        Task UpdateAsync(T instance);
        Task DeleteAsync(T instance);
        Task PullAsync<U>(string queryId, IMobileServiceTableQuery<U> query, CancellationToken cancellationToken);
        Task PurgeAsync<U>(string queryId, IMobileServiceTableQuery<U> query, CancellationToken cancellationToken);
    }

    internal class MobileServiceSyncTable<T> : IMobileServiceSyncTable<T>
    {
        private readonly MobileServiceSyncContext _context;
        private readonly string _name = typeof(T).Name;

        public MobileServiceSyncTable(MobileServiceSyncContext context)
        {
            _context = context;
        }

        public IMobileServiceTableQuery<T> CreateQuery()
        {
            return new MobileServiceTableQuery<T>(this, items => items);
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate) => CreateQuery().Where(predicate);
        public IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector) => CreateQuery().OrderBy(keySelector);
        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector) => CreateQuery().OrderByDescending(keySelector);
        public Task<IEnumerable<T>> ToEnumerableAsync() => CreateQuery().ToEnumerableAsync();
        public Task<List<T>> ToListAsync() => CreateQuery().ToListAsync();

        internal List<T> ReadAll()
        {
            return _context.ReadAll(_name).Select(j => j.ToObject<T>(MobileServiceSerializer.Serializer)).ToList();
        }

        /// <summary>Returns the local item with this id, or null.</summary>
        public Task<T> LookupAsync(string id)
        {
            var item = _context.Lookup(_name, id);
            return Task.FromResult(item == null ? default : item.ToObject<T>(MobileServiceSerializer.Serializer));
        }

        /// <summary>Writes a new local row (a missing id becomes a new GUID, also set on the instance) and queues an insert.</summary>
        public Task InsertAsync(T instance)
        {
            var item = MobileServiceSerializer.ToJObject(instance);
            if (string.IsNullOrEmpty(MobileServiceSerializer.GetId(item)))
            {
                string id = Guid.NewGuid().ToString("N");
                item["id"] = id;
                MobileServiceSerializer.SetId(instance, id);
            }
            _context.Write(_name, MobileServiceTableOperationKind.Insert, item);
            return Task.CompletedTask;
        }

        public Task UpdateAsync(T instance)
        {
            _context.Write(_name, MobileServiceTableOperationKind.Update, ItemWithId(instance));
            return Task.CompletedTask;
        }

        public Task DeleteAsync(T instance)
        {
            _context.Write(_name, MobileServiceTableOperationKind.Delete, ItemWithId(instance));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Pushes first when this table has pending operations, then pulls the server's rows changed since the
        /// query id's delta token. Only the table counts; the query's filters are not sent to the server.
        /// </summary>
        public Task PullAsync<U>(string queryId, IMobileServiceTableQuery<U> query, CancellationToken cancellationToken)
        {
            return _context.PullAsync(_name, queryId, cancellationToken);
        }

        /// <summary>Deletes the local rows the query matches and forgets the query id's delta token; refuses while operations are pending.</summary>
        public Task PurgeAsync<U>(string queryId, IMobileServiceTableQuery<U> query, CancellationToken cancellationToken)
        {
            var ids = ((MobileServiceTableQuery<U>)query).Execute()
                .Select(item => MobileServiceSerializer.GetId(MobileServiceSerializer.ToJObject(item)));
            _context.Purge(_name, queryId, ids.ToList());
            return Task.CompletedTask;
        }

        private static JObject ItemWithId(T instance)
        {
            var item = MobileServiceSerializer.ToJObject(instance);
            if (string.IsNullOrEmpty(MobileServiceSerializer.GetId(item)))
                throw new ArgumentException("The item has no id.", nameof(instance));
            return item;
        }
    }
}
