/*
 * Scene component that links a GameObject to a DialogActor asset by registering with it in Awake,
 * and then plays forwarded dialog audio on its own GameObject. It keeps one current audio
 * reference and stops the previous one before it starts the next. Its look target is its transform
 * position, while the lipsync, conversation and look calls do nothing.
 */
using ObvoLin.Audio;
using ObvoLin.Lipsync;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    public class DialogSpeaker : MonoBehaviour, IDialogSpeaker, ILookTarget
    {
        [SerializeField]
        private DialogActor m_actor;
        private AudioManagerInternal.DialogAudioReference m_currentAudio;

        ILookTarget IDialogSpeaker.lookTarget => this;

        Vector3 ILookTarget.GetLookTarget()
        {
            return transform.position;
        }

        /// <summary>
        /// m_actor must be assigned in the inspector; registering replaces the actor's earlier
        /// speaker, so the last speaker to wake is the one used.
        /// </summary>
        private void Awake()
        {
            m_actor.Register(this);
        }

        /// <summary>
        /// The new reference is kept so that the next call can stop this line before it plays
        /// another.
        /// </summary>
        public AudioManagerInternal.DialogAudioReference PlayDialog(AudioManagerInternal.DialogPlayData r)
        {
            if(m_currentAudio != null)
            {
                StopDialog(m_currentAudio);
            }
            m_currentAudio = new AudioManagerInternal.DialogAudioReference();
            AudioManagerInternal.PlayDialog(r, gameObject, m_currentAudio);
            return m_currentAudio;
        }

        public void StopDialog(AudioManagerInternal.DialogAudioReference r)
        {
            if (r != null)
            {
                r.StopDialog();
            }
        }
        public void StopDialog() { /* Not used at this point */ }
        public void ConversationStarted(ConversationController c) {}
        public void ConversationFinished(ConversationController c) { }

        void IDialogSpeaker.RegisterLipsyncActor(int id, LipsyncBehaviour a) { }
        void IDialogSpeaker.UnregisterLipsyncActor(int id) { }
        void IDialogSpeaker.SetCurrentLipsyncActor(int id) { }

        // LOOK ACCESS
        public void LookPrimary(Transform p) { }
        public void LookPrimary(Vector3 p) { }
        public void ResetLookPrimary() { }

        public void LookSecondary(Transform p) { }
        public void LookSecondary(Vector3 p) { }
        public void ResetLookSecondary() { }

        public void ResetLookTargets() { }
    }
} // namespace ObvoLin.DialogSystem
