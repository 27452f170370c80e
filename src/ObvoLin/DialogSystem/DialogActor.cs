/*
 * Actor asset that forwards playback, conversation and lipsync calls to the scene speaker most
 * recently passed to Register; without one, these calls do nothing and PlayDialog returns null. It
 * also keeps three runtime look-target records, exposed through ILookDataContainer, which the
 * global look methods set and reset. Because this is a ScriptableObject, registration and look
 * state live on the shared asset and are seen by every user of it.
 */
using UnityEngine;
using ObvoLin.Audio;
using System.Collections.Generic;
using ObvoLin.Lipsync;

namespace ObvoLin.DialogSystem
{
    [CreateAssetMenu(menuName = ("ObvoLin/DialogSystem/Create Actor"))]
    public class DialogActor : ScriptableObject, ILookDataContainer
    {
        public Color ActorColor = Color.white;

        [SerializeField]
        private bool m_isPlayer = false;
        public bool isPlayer { get { return m_isPlayer; } }

        [SerializeField]
        private SpeakerType _speakerType;

        /// <summary>
        /// Not serialized, so it stays null each session until a speaker calls Register; each new
        /// registration replaces the previous one.
        /// </summary>
        [System.NonSerialized]
        private IDialogSpeaker m_registeredActor = null;
        public IDialogSpeaker registeredActor { get { return m_registeredActor; } }

        [SerializeField]
        private List<Variable> m_variables;

        [System.NonSerialized]
        private LookData _primaryTarget = new LookData(false);
        LookData ILookDataContainer.primaryTarget => _primaryTarget;
        [System.NonSerialized]
        private LookData _secondaryTarget = new LookData(false);
        LookData ILookDataContainer.secondaryTarget => _secondaryTarget;
        [System.NonSerialized]
        private LookData _dartTarget = new LookData(true);
        LookData ILookDataContainer.dartTarget => _dartTarget;

        public ILookTarget GetLookTarget()
        {
            return m_registeredActor?.lookTarget;
        }

        /// <summary>
        /// A negative SpeakerTypeInt is replaced with this actor's serialized speaker type before
        /// the data is forwarded.
        /// </summary>
        public AudioManagerInternal.DialogAudioReference PlayDialog(AudioManagerInternal.DialogPlayData r)
        {
            if (m_registeredActor != null)
            {
                if (r.SpeakerTypeInt < 0)
                {
                    r.SpeakerType = _speakerType;
                }
                return m_registeredActor.PlayDialog(r);
            }
            return null;
        }
        public void StopDialog(AudioManagerInternal.DialogAudioReference r)
        {
            if (m_registeredActor != null)
            {
                m_registeredActor.StopDialog(r);
            }
        }
        public void StopDialog()
        {
            if (m_registeredActor != null)
            {
                m_registeredActor.StopDialog();
            }
        }
        public void Register(IDialogSpeaker s)
        {
            m_registeredActor = s;
        }

        public void ConversationStarted(ConversationController c)
        {
            if (m_registeredActor != null)
            {
                m_registeredActor.ConversationStarted(c);
            }
        }
        public void ConversationFinished(ConversationController c)
        {
            if (m_registeredActor != null)
            {
                m_registeredActor.ConversationFinished(c);
            }
        }
        /// <summary>
        /// The answer comes from the global dialog system, not from this asset's own state.
        /// </summary>
        public bool isInConversation()
        {
            return DialogSystemInternal.IsActorInConversation(this);
        }

        public void RegisterLipsyncActor(int id, LipsyncBehaviour a)
        {
            if(m_registeredActor != null)
            {
                m_registeredActor.RegisterLipsyncActor(id, a);
            }
        }
        
        public void UnregisterLipsyncActor(int id)
        {
            if(m_registeredActor != null)
            {
                m_registeredActor.UnregisterLipsyncActor(id);
            }
        }

        public void SetCurrentLipsyncActor(int id)
        {
            if (m_registeredActor != null)
            {
                m_registeredActor.SetCurrentLipsyncActor(id);
            }
        }

        // GLOBAL ACCESS
        public void LookPrimary(Transform p)
        {
            _primaryTarget.SetTarget(p);
            _primaryTarget.IsValid = true;
        }
        public void LookPrimary(Vector3 p)
        {
            _primaryTarget.SetTarget(p);
            _primaryTarget.IsValid = true;
        }
        public void LookPrimary(ILookTarget p)
        {
            _primaryTarget.SetTarget(p);
            _primaryTarget.IsValid = true;
        }
        /// <summary>
        /// Clears only the valid flag; the stored target stays in place.
        /// </summary>
        public void ResetLookPrimary()
        {
            _primaryTarget.IsValid = false;
        }

        /// <summary>
        /// The three secondary setters mark the record non-local, unlike LookDartSecondary, which
        /// writes a local direction into the same secondary record.
        /// </summary>
        public void LookSecondary(Transform p)
        {
            _secondaryTarget.SetTarget(p);
            _secondaryTarget.IsValid = true;
            _secondaryTarget.SetLocal(false);
        }
        public void LookSecondary(Vector3 p)
        {
            _secondaryTarget.SetTarget(p);
            _secondaryTarget.IsValid = true;
            _secondaryTarget.SetLocal(false);
        }
        public void LookSecondary(ILookTarget p)
        {
            _secondaryTarget.SetTarget(p);
            _secondaryTarget.IsValid = true;
            _secondaryTarget.SetLocal(false);
        }
        public void ResetLookSecondary()
        {
            _secondaryTarget.IsValid = false;
            _secondaryTarget.SetLocal(false);
        }

        /// <summary>
        /// Writes to the secondary record, not the dart record.
        /// </summary>
        public void LookDartSecondary(Vector2 dir, bool force)
        {
            _secondaryTarget.Direction = dir;
            _secondaryTarget.IsValid = true;
            _secondaryTarget.SetLocal(true);
        }

        /// <summary>
        /// Clears validity and direction on all three records and unforces the dart record; stored
        /// targets and the secondary local flag are left unchanged.
        /// </summary>
        public void ResetLookTargets()
        {
            _dartTarget.IsValid = _secondaryTarget.IsValid = _primaryTarget.IsValid = false;
            _dartTarget.Direction = _secondaryTarget.Direction = _primaryTarget.Direction = Vector2.zero;
            _dartTarget.IsForced = false;
        }
    }
} // namespace ObvoLin.DialogSystem
