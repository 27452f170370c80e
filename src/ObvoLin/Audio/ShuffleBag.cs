using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.Audio
{
    /// <summary>
    /// Hands out every item once in random order, then refills itself, so no item repeats before
    /// all of them have been drawn. The last item of one round may be the first of the next.
    /// </summary>
    public class ShuffleBag<T>
    {
        private List<T> m_items;

        /// <summary>
        /// Items at 0..m_cursor are still in the bag. -1 means the bag is empty and refills on the
        /// next draw.
        /// </summary>
        private int m_cursor = -1;

        public ShuffleBag(int capacity)
        {
            m_items = new List<T>(capacity);
        }

        /// <summary>
        /// Replaces the contents with the given items and starts a new round.
        /// </summary>
        public void AutoFillBag(T[] items)
        {
            m_items.Clear();
            m_items.AddRange(items);
            m_cursor = -1;
        }

        public T Next()
        {
            if (m_cursor < 0)
            {
                m_cursor = m_items.Count - 1;
            }

            // The drawn item is swapped behind the cursor, out of this round.
            int index = Random.Range(0, m_cursor + 1);
            T item = m_items[index];
            m_items[index] = m_items[m_cursor];
            m_items[m_cursor] = item;
            m_cursor--;

            return item;
        }
    }
}
