/*
 * Observable list of items that carries one shared Key, so items can be shown grouped under that
 * key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace peltanix
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        /// <summary>
        /// Adding through Items puts the elements into the underlying list directly, so building
        /// the group raises no CollectionChanged events.
        /// </summary>
        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
}
