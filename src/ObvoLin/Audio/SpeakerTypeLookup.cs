/*
 * An ordered list of speaker types that maps between SpeakerType assets and integer indices for
 * dialog playback.
 */
using UnityEngine;

namespace ObvoLin.Audio
{
    [CreateAssetMenu(menuName = "ObvoLin/Audio/SpeakerTypeLookup")]
    public class SpeakerTypeLookup : ScriptableObject
    {
        [SerializeField] private SpeakerType[] m_lookup;

        /// <summary>
        /// Linear search by equality; -1 means the type is not in the list.
        /// </summary>
        public int GetIndex(SpeakerType t)
        {
            for (int i = 0; i < m_lookup.Length; i++)
            {
                if (m_lookup[i] == t)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Out-of-range indices, negative or too large, fall back to entry 0, which finalIndex then
        /// reports.
        /// </summary>
        public SpeakerType GetSpeaker(int index, out int finalIndex)
        {
            if (index < 0 || index >= m_lookup.Length)
                index = 0;

            finalIndex = index;

            return m_lookup[index];
        }
    }
}
