/*
 * Asset with a catalogue of items, a runtime list of held item ids and a set of listeners told
 * about gifts and resets. Init must run before GetItem, IsItemIDValid or GiveItem(int), because it
 * builds the id lookup from the serialized array. The held list and listeners are not serialized,
 * so they start empty each session.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    [CreateAssetMenu(menuName = "ObvoLin/DialogSystem/Inventory")]
    public class Inventory : ScriptableObject
    {
        [SerializeField]
        private InventoryItem[] m_availableItems;

        [System.NonSerialized]
        private List<int> _currentInventory = new List<int>();
        public List<int> currentInventory
        {
            get { return _currentInventory; }
        }

        [System.NonSerialized]
        private Dictionary<int, InventoryItem> m_inventoryItemLookup;

        [System.NonSerialized]
        private List<IInventoryListener> m_listeners = new List<IInventoryListener>();

        /// <summary>
        /// Removing first keeps each listener registered once and moves a re-added listener to the
        /// end of the notify order.
        /// </summary>
        public void AddListener(IInventoryListener l)
        {
            m_listeners.Remove(l);

            m_listeners.Add(l);
        }
        public void RemoveListener(IInventoryListener l)
        {
            m_listeners.Remove(l);
        }

        /// <summary>
        /// Rebuilds the lookup from scratch on each call; Dictionary.Add throws on duplicate ItemID
        /// values.
        /// </summary>
        public void Init()
        {
            m_inventoryItemLookup = new Dictionary<int, InventoryItem>();
            for(var i = 0; i < m_availableItems.Length; ++i)
            {
                m_inventoryItemLookup.Add(m_availableItems[i].ItemID, m_availableItems[i]);
            }
        }

        public InventoryItem GetItem(int id)
        {
            InventoryItem i = null;
            m_inventoryItemLookup.TryGetValue(id, out i);            
            return i;
        }

        public bool IsItemIDValid(int id)
        {
            return m_inventoryItemLookup.ContainsKey(id);
        }

        /// <summary>
        /// Null items are ignored; the same id can be held more than once, and null listener
        /// entries are skipped.
        /// </summary>
        public void GiveItem(InventoryItem item)
        {
            if(item == null)
            {
                return;
            }
            _currentInventory.Add(item.ItemID);
            
            for(var i = 0; i < m_listeners.Count; ++i)
            {
                if(m_listeners[i] != null)
                {
                    m_listeners[i].OnItemRecieved(item);
                }
            }
        }
        /// <summary>
        /// Unknown ids resolve to null and are ignored.
        /// </summary>
        public void GiveItem(int id)
        {
            GiveItem(GetItem(id));
        }

        /// <summary>
        /// The list is cleared before listeners are notified.
        /// </summary>
        public void ResetInventory()
        {
            _currentInventory.Clear();
            for ( var i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null)
                {
                    m_listeners[i].OnInventoryReset();
                }
            }
        }
    }
} // namespace ObvoLin.DialogSystem
