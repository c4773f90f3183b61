/*
 * Dictionary that raises CollectionChanged with a Reset action after the indexer setter, Add or
 * Clear, so bound views reload everything. These members hide the base ones with new rather than
 * overriding them, so Remove, TryAdd and calls made through a Dictionary or IDictionary reference
 * raise no event.
 */
using System.Collections.Specialized;

namespace RenveTec.Helpers
{
    /// <summary>
    /// Dictionary that tells bound views when its content changes.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public ObservableDictionary() { }

        public ObservableDictionary(IDictionary<TKey, TValue> dictionary) : base(dictionary) { }

        public new TValue this[TKey key]
        {
            get => base[key];
            set { base[key] = value; Changed(); }
        }

        public new void Add(TKey key, TValue value)
        {
            base.Add(key, value);
            Changed();
        }

        public new void Clear()
        {
            base.Clear();
            Changed();
        }

        private void Changed()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
