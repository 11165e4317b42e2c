/*
 * Keeps items in a dictionary keyed by their Id in upper case, so lookups, adds and removals all
 * ignore case.
 */
using System;
using System.Collections.Generic;

namespace rage.ToolLib.Repository
{
    public class Repository<TValue> where TValue : RepositoryItem
    {
        protected IDictionary<String, TValue> m_itemLookup;

        public Repository()
        {
            m_itemLookup = new Dictionary<String, TValue>();
        }

        public IEnumerable<TValue> Items
        {
            get
            {
                return m_itemLookup.Values;
            }
        }

        public bool TryGetItem(String id, out TValue item)
        {
            return m_itemLookup.TryGetValue(id.ToUpper(), out item);
        }

        public void Add(TValue item)
        {
            // Indexer assignment means an item whose Id differs only in case replaces the stored
            // one instead of throwing.
            m_itemLookup[item.Id.ToUpper()] = item;
        }

        public void Remove(TValue item)
        {
            m_itemLookup.Remove(item.Id.ToUpper());
        }
    }
}
