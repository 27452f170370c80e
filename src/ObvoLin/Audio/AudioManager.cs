/*
 * Unity component that passes its serialized speaker lookup to AudioManagerInternal once on Awake,
 * then forwards every frame's Update to AudioManagerInternal.GameUpdate.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using FMOD;

namespace ObvoLin.Audio
{
    public class AudioManager : MonoBehaviour
    {
        public SpeakerTypeLookup SpeakerTypeLookup;

        private void Awake()
        {
            AudioManagerInternal.Initialize(SpeakerTypeLookup);
        }

        void Update()
        {
            AudioManagerInternal.GameUpdate();
        }
    }
}
