/*
 * Ties one scene character to the dialog system: it registers itself as a speaker, plays dialog
 * audio from a chosen lipsync behaviour, and reports movement either from its pathfinding agent or
 * from a per-frame manual override. Lipsync behaviours are kept by integer id, and one of them is
 * current; audio is played from its audio point and its mouth is driven while audio runs.
 * PlayDialog starts speech, Update samples lip poses each frame until the audio finishes, and
 * EndDialog leaves the mouth on the clip's last frame. Manual movement set through
 * SetMovementDirection or MovePosition lasts only until the end of this component's next Update.
 */
using ObvoLin;
using ObvoLin.Audio;
using Spine.Unity;
using ObvoLin.Pathfinding;
using System.Collections.Generic;
using UnityEngine;
using ObvoLin.DialogSystem;
using ObvoLin.Lipsync;

namespace LanleRex
{
    /// <summary>
    /// Acts as the dialog speaker and as its own look target, so dialog code can both play lines
    /// through it and aim at its current lipsync behaviour.
    /// </summary>
    public class GameActor : MonoBehaviour, IDialogSpeaker, ILookTarget
    {
        [SerializeField] private Agent m_meshAgent;
        [SerializeField] private DialogActor m_actorRef;
        [SerializeField] private LipsyncBehaviour m_primaryLipsyncActor;

        /// <summary>
        /// Starts out as the primary behaviour, because Awake selects id -1 and an unknown id falls
        /// back to the primary.
        /// </summary>
        private LipsyncBehaviour m_currentLipsyncActor;
        private Dictionary<int, LipsyncBehaviour> m_registeredLipsyncActors = new Dictionary<int, LipsyncBehaviour>();

        private bool m_isSpeaking;

        private Vector2 _movementDirection = Vector2.zero;

        const byte DUMMY_LIP_A = 10;
        const byte DUMMY_LIP_B = 2;

        #region Properties
        public Agent meshAgent => m_meshAgent;
        public DialogActor actorRef => m_actorRef;

        public LipsyncBehaviour currentLipsyncActor => m_currentLipsyncActor;

        /// <summary>
        /// While an override is active, any non-zero direction counts as moving, so MovePosition
        /// with no displacement reads as standing still.
        /// </summary>
        public bool isMoving
        {
            get
            {
                if (_movementOverridden)
                    return _movementDirection.magnitude > 0f;
                // The bool conversion uses Unity's existence check, so a missing or destroyed agent
                // reads as not moving.
                return (m_meshAgent && m_meshAgent.isMoving);
            }
        }

        public bool isRunning => (m_meshAgent && m_meshAgent.isRunning);

        /// <summary>
        /// Returns the override direction when one is set this frame, otherwise the agent's 2D
        /// direction, or zero if there is no agent.
        /// </summary>
        public Vector2 movementDirection
        {
            get
            {
                if (_movementOverridden)
                    return _movementDirection;
                return m_meshAgent ? m_meshAgent.movementDirection_2D : Vector2.zero;
            }
        }

        ILookTarget IDialogSpeaker.lookTarget => this;
        #endregion

        #region ILookTarget
        /// <summary>
        /// Delegates to the current lipsync behaviour, so the look point follows whichever
        /// behaviour SetCurrentLipsyncActor last chose.
        /// </summary>
        Vector3 ILookTarget.GetLookTarget()
        {
            return m_currentLipsyncActor.GetLookTarget();
        }
        #endregion

        /// <summary>
        /// Dictionary.Add throws if the id is already registered, so an id must be unregistered
        /// before it is reused.
        /// </summary>
        public void RegisterLipsyncActor(int id, LipsyncBehaviour a)
        {
            m_registeredLipsyncActors.Add(id, a);
        }
        /// <summary>
        /// Removing an id that was never registered is a no-op; if it was the current behaviour,
        /// that reference stays current.
        /// </summary>
        public void UnregisterLipsyncActor(int id)
        {
            m_registeredLipsyncActors.Remove(id);
        }

        /// <summary>
        /// Any id not in the registry, such as -1, selects the primary behaviour. If audio is
        /// playing, it is moved to the new behaviour's audio point so the sound follows the
        /// speaking mouth.
        /// </summary>
        public void SetCurrentLipsyncActor(int id)
        {
            if (m_registeredLipsyncActors.TryGetValue(id, out LipsyncBehaviour a))
            {
                m_currentLipsyncActor = a;
                if (m_currentAudio != null)
                    m_currentAudio.ChangeGameObject(m_currentLipsyncActor.audioPoint);
            }
            else
            {
                m_currentLipsyncActor = m_primaryLipsyncActor;
                if (m_currentAudio != null)
                    m_currentAudio.ChangeGameObject(m_currentLipsyncActor.audioPoint);
            }
        }

        private void Awake()
        {
            // Register with the dialog controller
            if (m_actorRef)
                m_actorRef.Register(this);

            SetCurrentLipsyncActor(-1);
        }

        #region Speaking
        private AudioManagerInternal.DialogPlayData m_currentAudioData;
        private AudioManagerInternal.DialogAudioReference m_currentAudio;

        /// <summary>
        /// Stops any line already playing before starting the new one. The new reference is
        /// returned even when playback fails, but the speaking flag and play data are only set on
        /// success.
        /// </summary>
        public AudioManagerInternal.DialogAudioReference PlayDialog(AudioManagerInternal.DialogPlayData r)
        {
            if (m_currentAudio != null)
                StopDialog(m_currentAudio);

            m_currentAudio = new AudioManagerInternal.DialogAudioReference();
            if (AudioManagerInternal.PlayDialog(r, m_currentLipsyncActor.audioPoint, m_currentAudio))
            {
                m_currentAudioData = r;
                m_isSpeaking = true;

                if (m_currentAudioData.Reference.Lipsync != null)
                {
                    m_currentLipsyncActor.OnStartLipsync(m_currentAudioData.Reference.Lipsync);
                    // The clip itself is also notified that lipsync is starting, after the
                    // behaviour has been prepared with it.
                    m_currentAudioData.Reference.Lipsync.OnStartLipsync(-1);
                }
            }

            return m_currentAudio;
        }

        /// <summary>
        /// Ending speech here clears this actor's speaking state, whichever reference is passed in.
        /// </summary>
        public void StopDialog(AudioManagerInternal.DialogAudioReference r)
        {
            if (r != null)
            {
                r.StopDialog();

                EndDialog();
            }
        }

        public void StopDialog()
        {
            if (m_currentAudio != null)
                StopDialog(m_currentAudio);
        }

        /// <summary>
        /// Sampling the last frame leaves the mouth in the clip's final pose instead of wherever
        /// the last Update left it.
        /// </summary>
        private void EndDialog()
        {
            m_isSpeaking = false;

            if (m_currentAudioData.Reference != null && m_currentAudioData.Reference.Lipsync)
                m_currentLipsyncActor.SampleLastFrame(m_currentAudioData.Reference.Lipsync);
        }

        /// <summary>
        /// Each frame of speech either samples the lipsync clip at the audio's playback time or,
        /// without a clip, flaps the lips; finished audio ends the dialog once.
        /// </summary>
        private void Update()
        {
            if (m_isSpeaking)
            {
                if (m_currentAudio != null)
                {
                    if (!m_currentAudio.isFinished)
                    {
                        float time = m_currentAudio.GetPlaybackTime();
                        if (m_currentAudioData.Reference.Lipsync != null)
                        {
                            m_currentLipsyncActor.SampleLipsync(m_currentAudioData.Reference.Lipsync, time, false);
                        }
                        else
                        {
                            // Converts seconds to tenths and rounds, so the pose flips every 0.1
                            // s; for example 0.34 s gives 3, which is odd, and selects
                            // DUMMY_LIP_A.
                            time = Mathf.Round(time * 1000f / 100f);

                            if (time % 2f > 0)
                                m_currentLipsyncActor.SetLips(DUMMY_LIP_A);
                            else
                                m_currentLipsyncActor.SetLips(DUMMY_LIP_B);
                        }
                    }
                    else
                    {
                        EndDialog();
                    }
                }
            }

            // Clears the override every frame, so callers must renew it each frame to keep driving
            // movement by hand.
            _movementOverridden = false;
        }
        #endregion

        public void ConversationStarted(ConversationController c)
        {
        }

        public void ConversationFinished(ConversationController c)
        {
        }

        public void SetPosition(Vector3 p) { transform.position = p; }

        /// <summary>
        /// The direction comes from the horizontal x/z displacement; moving from (0,0,0) to (3,5,4)
        /// gives (0.6,0.8), and no displacement gives zero.
        /// </summary>
        public void MovePosition(Vector3 newPos)
        {
            Vector3 currPos = transform.position;
            transform.position = newPos;
            var diff = newPos - currPos;
            SetMovementDirection(new Vector2(diff.x, diff.z).normalized);
        }
        public void SetMovementDirection(Vector2 dir)
        {
            _movementDirection = dir;
            _movementOverridden = true;
        }
        private bool _movementOverridden = false;

        public void SetActorActive(bool a)
        {
            gameObject.SetActive(a);
        }
    }
}
