/*
 * Asset that describes one inventory item: its id, display name and icon sprite, all read-only
 * from code.
 */
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    [CreateAssetMenu(menuName = "ObvoLin/DialogSystem/Inventory Item")]
    public class InventoryItem : ScriptableObject
    {
        /// <summary>
        /// Must be unique within an Inventory's available items, because Init uses it as a
        /// dictionary key.
        /// </summary>
        [SerializeField]
        private int m_itemID;
        public int ItemID
        {
            get { return m_itemID; }
        }

        [SerializeField]
        private string m_displayName;
        public string DisplayName
        {
            get { return m_displayName; }
        }

        [SerializeField]
        private Sprite m_icon;
        public Sprite Icon
        {
            get { return m_icon;}
        }
    }
} // namespace ObvoLin.DialogSystem
