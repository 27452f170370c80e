using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.Utils
{
    /// <summary>
    /// A Dictionary Unity can save: it is written out as two parallel lists and rebuilt from them
    /// on load. Unity serializes only concrete subclasses, such as DialogDictionary.
    /// </summary>
    [System.Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> m_keys = new List<TKey>();
        [SerializeField] private List<TValue> m_values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            m_keys.Clear();
            m_values.Clear();
            foreach (var pair in this)
            {
                m_keys.Add(pair.Key);
                m_values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();
            for (int i = 0; i < m_keys.Count; i++)
                this[m_keys[i]] = m_values[i];
        }
    }
}
