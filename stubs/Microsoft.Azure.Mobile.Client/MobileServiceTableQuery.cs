// Stand-in for the Azure Mobile Apps client, written for this app: a query over a local sync table;
// the LINQ expressions are evaluated in memory over the table's deserialized rows.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Sync;

namespace Microsoft.WindowsAzure.MobileServices
{
    /// <summary>
    /// Only Where, OrderBy and OrderByDescending exist here; the real query interface also has
    /// Skip, Take, ThenBy, Select and more. The expressions are compiled and run as plain C#, so
    /// this stub accepts expressions that the real client cannot translate and rejects with
    /// NotSupportedException.
    /// </summary>
    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);
        IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector);
        IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector);
        Task<IEnumerable<T>> ToEnumerableAsync();
        Task<List<T>> ToListAsync();
    }

    internal class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>
    {
        private readonly MobileServiceSyncTable<T> _table;
        private readonly Func<IEnumerable<T>, IEnumerable<T>> _apply;

        public MobileServiceTableQuery(MobileServiceSyncTable<T> table, Func<IEnumerable<T>, IEnumerable<T>> apply)
        {
            _table = table;
            _apply = apply;
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            var f = predicate.Compile();
            return new MobileServiceTableQuery<T>(_table, items => _apply(items).Where(f));
        }

        public IMobileServiceTableQuery<T> OrderBy<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            var f = keySelector.Compile();
            return new MobileServiceTableQuery<T>(_table, items => _apply(items).OrderBy(f));
        }

        public IMobileServiceTableQuery<T> OrderByDescending<TKey>(Expression<Func<T, TKey>> keySelector)
        {
            var f = keySelector.Compile();
            return new MobileServiceTableQuery<T>(_table, items => _apply(items).OrderByDescending(f));
        }

        public Task<IEnumerable<T>> ToEnumerableAsync()
        {
            return Task.FromResult<IEnumerable<T>>(Execute());
        }

        public Task<List<T>> ToListAsync()
        {
            return Task.FromResult(Execute());
        }

        internal List<T> Execute()
        {
            return _apply(_table.ReadAll()).ToList();
        }
    }
}
