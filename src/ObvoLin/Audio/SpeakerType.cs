/*
 * A ScriptableObject naming the FMOD events for a speaker's 2D and 3D dialog; AudioManagerInternal
 * picks one of them when creating a dialog instance.
 */
using FMODUnity;
using UnityEngine;

namespace ObvoLin.Audio
{
    [CreateAssetMenu(menuName = "ObvoLin/Audio/SpeakerType")]
    public class SpeakerType : ScriptableObject
    {
        [SerializeField] [EventRef] private string m_2dEventName;
        [SerializeField] [EventRef] private string m_3dEventName;

        public string eventName2D
        {
            get { return m_2dEventName; }
        }

        public string eventName3D
        {
            get { return m_3dEventName; }
        }

        /// <summary>
        /// true picks the 2D event, false the 3D one.
        /// </summary>
        public string GetEvent(bool is2D)
        {
            return is2D ? m_2dEventName : m_3dEventName;
        }
    }
}
