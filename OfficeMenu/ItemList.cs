/*
 * An IList<T> wraps a List<T> and raises Added and Removed so that an observer can keep a view in
 * step with the contents. Insert, Add and the indexer setter store the element first and then
 * raise Added. RemoveAt raises Removed after removing the element, Remove raises it before, and
 * Clear raises it for every element before emptying the list. All reads go straight to the inner
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace OfficeMenu
{
    public class ItemList<T> : IList<T>
    {

        /// <summary>
        /// Handlers receive the list itself and the affected element, so they can look up positions
        /// with IndexOf.
        /// </summary>
        public delegate void ItemEventHander(ItemList<T> sender, T item);
        public event ItemEventHander Added;
        public event ItemEventHander Removed;

        private List<T> m_items = new List<T>();

        public ItemList()
        { 
        }


        public int IndexOf(T item)
        {
            return m_items.IndexOf(item);
        }

        /// <summary>
        /// Added is raised after the insertion, so a handler calling IndexOf gets the element's new
        /// position.
        /// </summary>
        public void Insert(int index, T item)
        {
            m_items.Insert(index, item);

            if (Added != null)
               Added(this, item);
        }

        public void RemoveAt(int index)
        {
            // The element is read before removal so that Removed can pass it on; an out-of-range
            // index throws before any event is raised.
            T tmpItem = m_items[index];
            m_items.RemoveAt(index);

            if (Removed != null)
                Removed(this, tmpItem);
        }

        public T this[int index]
        {
            get
            {
                return m_items[index];
            }
            set
            {
                // Replacing an element is a removal and an insertion, so the Menu swaps the button.
                T tmpItem = m_items[index];
                m_items[index] = value;

                if (Removed != null)
                    Removed(this, tmpItem);
                if (Added != null)
                    Added(this, value);
            }
        }

        public void Add(T item)
        {
            m_items.Add(item);

            if (Added != null)
               Added(this, item);
        }

        /// <summary>
        /// Removed runs for every element while the list is still full, and the list is emptied
        /// afterwards.
        /// </summary>
        public void Clear()
        {
            if (Removed != null)
                foreach (T item in m_items)
                {
                    Removed(this, item);
                }

            m_items.Clear();
        }

        public bool Contains(T item)
        {
            return m_items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            m_items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removed is raised before List.Remove is called, and List.Remove's bool result is
        /// returned.
        /// </summary>
        public bool Remove(T item)
        {
            if (Removed != null)
                Removed(this, item);

            return m_items.Remove(item); 
        }

        public System.Collections.Generic.IEnumerator<T> GetEnumerator()
        {
            return m_items.GetEnumerator();
         
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_items.GetEnumerator();
        }
    }

}
