/*
 * Drives FMOD Studio playback for dialog lines, one-shots and a game-loop bus, and holds bank load
 * and unload requests until FlushBanks applies them. A dialog play resolves the speaker's event
 * and tags the instance with pinned user data holding the FMOD sound name, the speaker index and a
 * notify ID, then starts and releases it. The static callback fills the event's programmer sound
 * from that name and queues Started or Stopped notices keyed by notify ID. GameUpdate later passes
 * those notices to the DialogAudioReference registered under each ID, and drops the registration
 * after Stopped. Initialize must run before any dialog is played.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using AOT;
using FMOD.Studio;
using UnityEngine;

namespace ObvoLin.Audio
{
    public class AudioManagerInternal
    {
        /// <summary>
        /// Set by the first Initialize call; later calls return early, so the lookup given first
        /// stays in use.
        /// </summary>
        public static bool isInitialized { get; private set; }

        /// <summary>
        /// Maps notify IDs to the reference waiting for events. PlayDialogInternal fills it, and
        /// ParseCallback removes an ID when it handles a Stopped notice for it.
        /// </summary>
        private static Dictionary<uint, DialogAudioReference> m_cachedNotify = new Dictionary<uint, DialogAudioReference>();

        private static SpeakerTypeLookup speakerTypes;
        /// <summary>
        /// Held in a static field so the delegate handed to native FMOD stays referenced for as
        /// long as instances may call it.
        /// </summary>
        private static EVENT_CALLBACK dialogueCallback;
        private static bool streamDialogs = false;
        /// <summary>
        /// Last ID handed out; 0 is reserved to mean no listener.
        /// </summary>
        private static uint CurrentEventNotifyID = 0;

        /// <summary>
        /// Must run before PlayDialog, because dialog instances read speakerTypes and take the
        /// callback stored here.
        /// </summary>
        public static void Initialize(SpeakerTypeLookup speakers)
        {
            if (isInitialized)
                return;

            speakerTypes = speakers;
            dialogueCallback = DialogueEventCallback;

            isInitialized = true;
        }

        /// <summary>
        /// FMOD callbacks append to the first list. GameUpdate moves its contents into the second
        /// list before processing, so notices added during processing wait for the next update.
        /// </summary>
        private static List<CallbackData> m_queuedCallbacks = new List<CallbackData>();
        private static List<CallbackData> m_queuedCallbacksCurrent = new List<CallbackData>();


        /// <summary>
        /// Pending bank requests keyed by bank name. A name sits in at most one of the two maps,
        /// and the most recent request wins.
        /// </summary>
        private static Dictionary<string, BankData> banksToLoad = new Dictionary<string, BankData>();
        private static Dictionary<string, BankData> banksToUnload = new Dictionary<string, BankData>();

        [System.Serializable]
        public struct BankData
        {
            [FMODUnity.BankRef]
            public string BankName;
            public bool LoadSamples;
        }

        /// <summary>
        /// A repeated load request for the same name is ignored and keeps the first BankData. A
        /// pending unload of that name is cancelled; for example, unload A then load A leaves only
        /// A queued for load.
        /// </summary>
        public static void AddBankToLoad(BankData bank)
        {
            if (banksToLoad.ContainsKey(bank.BankName))
                return;

            banksToLoad.Add(bank.BankName, bank);

            if (banksToUnload.ContainsKey(bank.BankName))
            {
                banksToUnload.Remove(bank.BankName);
            }
        }

        /// <summary>
        /// Mirror of AddBankToLoad: a repeated unload is ignored, and a pending load of the same
        /// bank is cancelled.
        /// </summary>
        public static void AddBankToUnload(BankData bank)
        {
            if (banksToUnload.ContainsKey(bank.BankName))
                return;

            banksToUnload.Add(bank.BankName, bank);

            if (banksToLoad.ContainsKey(bank.BankName))
            {
                banksToLoad.Remove(bank.BankName);
            }
        }

        //Should not be called whilst a section is loading!
        public static void FlushBanks()
        {
            // Unloads run before loads, and both maps are cleared afterwards, so each request is
            // applied once per flush.
            foreach (var bank in banksToUnload.Values)
            {
                FMODUnity.RuntimeManager.UnloadBank(bank.BankName);
            }

            foreach (var bank in banksToLoad.Values)
            {
                FMODUnity.RuntimeManager.LoadBank(bank.BankName, bank.LoadSamples);
            }

            banksToLoad.Clear();
            banksToUnload.Clear();
        }

        public static bool anyBankLoading
        {
            get { return FMODUnity.RuntimeManager.AnyBankLoading(); }
        }

        /// <summary>
        /// Pauses or resumes the GameLoop bus as a whole.
        /// </summary>
        public static void PauseGameLoop(bool p)
        {
            var bus = FMODUnity.RuntimeManager.GetBus("bus:/GameLoop");
            bus.setPaused(p);
        }

        public static void StopAllGameLoopAudio()
        {
            var bus = FMODUnity.RuntimeManager.GetBus("bus:/GameLoop");
            // IMMEDIATE cuts the events off without fade-outs.
            bus.stopAllEvents(STOP_MODE.IMMEDIATE);
        }

        public delegate void EventNotifyDelegate(CallbackEventData t);

        /// <summary>
        /// IDs start at 1 and wrap back to 1 on reaching uint.MaxValue, so 0 is never returned.
        /// </summary>
        private static uint GetNextEventID()
        {
            CurrentEventNotifyID++;
            if (CurrentEventNotifyID >= uint.MaxValue)
            {
                CurrentEventNotifyID = 1;
            }

            return CurrentEventNotifyID;
        }

        /// <summary>
        /// Caller-held handle for one played dialog line. PlayDialogInternal stores the FMOD
        /// instance here, and queued notices reach it through DoCallback when GameUpdate runs.
        /// </summary>
        public class DialogAudioReference
        {
            private EventNotifyDelegate onNotify;
            private bool m_isFinished = false;
            private bool m_muted = false;
            private float m_prevVolume = 1;

            public EventInstance instance;

            /// <summary>
            /// The finished state is updated before the listener runs, so on a Stopped notice the
            /// listener already sees isFinished as true.
            /// </summary>
            public void DoCallback(CallbackEventData cb)
            {
                if (cb.EventType == NotifyEventType.Started)
                {
                    DoStarted();
                }
                else if (cb.EventType == NotifyEventType.Stopped)
                {
                    DoStopped();
                }

                if (null != onNotify)
                {
                    onNotify.Invoke(cb);
                }
            }

            public void DoStarted()
            {
            }

            public void DoStopped()
            {
                m_isFinished = true;
            }

            public void ChangeGameObject(GameObject g)
            {
                if (instance.isValid())
                {
                    FMODUnity.RuntimeManager.AttachInstanceToGameObject(instance, g.transform);
                }
            }

            public bool isFinished
            {
                get { return m_isFinished; }
            }

            public void StopDialog()
            {
                if (instance.isValid())
                {
                    instance.stop(STOP_MODE.ALLOWFADEOUT);
                }
            }

            /// <summary>
            /// The volume in effect at mute time is saved and restored on unmute, and a call with
            /// the current state does nothing. m_muted changes even if the instance is no longer
            /// valid.
            /// </summary>
            public void Mute(bool m)
            {
                if (m == m_muted)
                    return;


                m_muted = m;

                if (instance.isValid())
                {
                    if (m)
                    {
                        instance.getVolume(out m_prevVolume);
                        instance.setVolume(0f);
                    }
                    else
                    {
                        instance.setVolume(m_prevVolume);
                    }
                }
            }

            /// <summary>
            /// Converts the timeline position from milliseconds to seconds; for example, 2500 ms
            /// gives 2.5.
            /// </summary>
            public float GetPlaybackTime()
            {
                int timeMs;
                instance.getTimelinePosition(out timeMs);
                return timeMs / 1000f;
            }
        }

        public struct CallbackEventData
        {
            public NotifyEventType EventType;
            public string EventName;
        }

        /// <summary>
        /// One deferred notice: the notify ID of the play it belongs to and what happened.
        /// </summary>
        public class CallbackData
        {
            public uint NotifyIndex;
            public CallbackEventData Data;

            public CallbackData(uint notifyIndex, CallbackEventData data)
            {
                NotifyIndex = notifyIndex;
                Data = data;
            }

            public void DoCallback(DialogAudioReference cb)
            {
                if (null != cb)
                {
                    cb.DoCallback(Data);
                }
            }
        }

        /// <summary>
        /// Boxed and pinned for each play and passed to FMOD as user data. Key is the GCHandle
        /// pointer of the pinned FMOD sound name, and a NotifyIndex of 0 means no listener was
        /// registered.
        /// </summary>
        private struct DialogUserData
        {
            public IntPtr Key;
            public int Speaker;
            public uint NotifyIndex;

            public DialogUserData(IntPtr key, int speaker, uint notifyIndex)
            {
                Key = key;
                NotifyIndex = notifyIndex;
                Speaker = speaker;
            }
        }

        /// <summary>
        /// Arguments for PlayDialog. A non-null SpeakerType wins over SpeakerTypeInt, and StartTime
        /// is measured in the same unit as the reference's DialogLength.
        /// </summary>
        public struct DialogPlayData
        {
            public DialogReference Reference;
            public SpeakerType SpeakerType;
            public int SpeakerTypeInt;
            public bool is2d;
            public float Volume;
            public float StartTime;
        }

        public enum NotifyEventType
        {
            Started,
            Stopped
        }


        /// <summary>
        /// Delivers the notice to the registered reference, then unregisters the ID on Stopped,
        /// which ends that play's notifications.
        /// </summary>
        private static void ParseCallback(CallbackData cb)
        {
            DialogAudioReference entry;
            if (m_cachedNotify.TryGetValue(cb.NotifyIndex, out entry))
            {
                cb.DoCallback(entry);

                if (cb.Data.EventType == NotifyEventType.Stopped)
                {
                    m_cachedNotify.Remove(cb.NotifyIndex);
                }
            }
        }

        /// <summary>
        /// With a SpeakerType, its index comes from the lookup and may be -1 if the type is absent.
        /// Otherwise the integer picks the speaker, and out-of-range values fall back to entry 0: 7
        /// in a three-entry lookup plays speaker 0 and reports 0.
        /// </summary>
        private static EventInstance GetDialogInstance(bool is2D, SpeakerType speaker, int speakerType,  out int finalSpeakerType)
        {
            if (null != speaker)
            {
                finalSpeakerType = speakerTypes.GetIndex(speaker);
                return FMODUnity.RuntimeManager.CreateInstance(speaker.GetEvent(is2D));
            }

            speaker = speakerTypes.GetSpeaker(speakerType, out finalSpeakerType);
            return FMODUnity.RuntimeManager.CreateInstance(speaker.GetEvent(is2D));
        }

        /// <summary>
        /// GetReference lets a combo pick one variation per call before playback; the chosen line's
        /// lipsync is started and true is returned. A null Reference plays nothing and returns
        /// false. data is a copy, so the caller's struct keeps its original Reference.
        /// </summary>
        public static bool PlayDialog(DialogPlayData data, GameObject speaker, DialogAudioReference reference)
        {
            if (null != data.Reference)
            {
                data.Reference = data.Reference.GetReference();

                if (null != data.Reference.Lipsync)
                {
                    data.Reference.Lipsync.OnStartLipsync(-1);
                }

                PlayDialogInternal(data, speaker, reference);

                return true;
            }

            return false;
        }

        private static EventInstance PlayDialogInternal(DialogPlayData data, GameObject go,
            DialogAudioReference callbackRef = null)
        {
            int speaker;
            var instance = GetDialogInstance(data.is2d, data.SpeakerType, data.SpeakerTypeInt, out speaker);

            uint notify = 0;
            // Only plays with a reference get an ID and a registry entry. Others keep notify 0,
            // and the callback queues nothing for them.
            if (null != callbackRef)
            {
                notify = GetNextEventID();
                m_cachedNotify.Add(notify, callbackRef);

                callbackRef.instance = instance;
            }

            // Both handles are pinned so their addresses stay valid while native FMOD holds them;
            // the DESTROYED callback frees them.
            var handleFMODName = GCHandle.Alloc(data.Reference.FMODName, GCHandleType.Pinned);
            var handleUserData = GCHandle.Alloc(new DialogUserData(GCHandle.ToIntPtr(handleFMODName), speaker, notify),
                GCHandleType.Pinned);
            instance.setUserData(GCHandle.ToIntPtr(handleUserData));
            instance.setCallback(dialogueCallback);


            instance.setVolume(data.Volume);

            // StartOffset is a percentage of the line's length. StartTime 3 with DialogLength 12
            // gives 25, and a start past the end clamps to 100.
            instance.setParameterByName("StartOffset",
                Mathf.Clamp01(data.StartTime / data.Reference.DialogLength) * 100, true);

            // Only 3D plays are positioned and attached to go, so go is used only here; no
            // rigidbody is passed.
            if (false == data.is2d)
            {
                Rigidbody2D rigidBody = null;
                instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(go, rigidBody));
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(instance, go.transform, rigidBody);
            }

            // Releasing after start lets the instance play to its end before FMOD destroys it,
            // which raises DESTROYED and frees the pinned handles.
            instance.start();
            instance.release();

            return instance;
        }

        /// <summary>
        /// FMOD calls this for each event created in PlayDialogInternal. It only queues notices and
        /// leaves game-side work to GameUpdate, and it returns OK for every callback type.
        /// </summary>
        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private static FMOD.RESULT DialogueEventCallback(EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr)
        {
            EventInstance instance = new EventInstance(instancePtr);

            IntPtr ud;
            instance.getUserData(out ud);
            var userHandle = GCHandle.FromIntPtr(ud);
            var userDialog = (DialogUserData)userHandle.Target;

            // The resource name is the FMODName, used as the key into FMOD's audio tables.
            GCHandle ResourceHandle = GCHandle.FromIntPtr(userDialog.Key);
            var resourceName = ResourceHandle.Target as string;
            switch (type)
            {
                case EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND:
                {
                    // Looks up the named sound in the loaded banks' audio tables, then hands back
                    // a created sound or stream by writing into the native properties. If the
                    // lookup or the creation fails, the properties are left unchanged.
                    var replacementSound = (PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr,
                        typeof(PROGRAMMER_SOUND_PROPERTIES));
                    SOUND_INFO info;
                    var studioSystem = FMODUnity.RuntimeManager.StudioSystem;
                    var result = studioSystem.getSoundInfo(resourceName, out info);

                    if (result == FMOD.RESULT.OK)
                    {
                        FMOD.Sound actualSound;
                        FMOD.RESULT soundResult;

                        var coreSystem = FMODUnity.RuntimeManager.CoreSystem;
                        if (false == streamDialogs)
                        {
                            soundResult = coreSystem.createSound(info.name_or_data, info.mode, ref info.exinfo,
                                out actualSound);
                        }
                        else
                        {
                            soundResult = coreSystem.createStream(info.name_or_data, info.mode, ref info.exinfo,
                                out actualSound);
                        }

                        if (soundResult == FMOD.RESULT.OK)
                        {
                            replacementSound.sound = actualSound.handle;
                            replacementSound.subsoundIndex = info.subsoundindex;
                            Marshal.StructureToPtr(replacementSound, parameterPtr, false);
                        }
                    }

                    break;
                }
                case EVENT_CALLBACK_TYPE.SOUND_PLAYED:
                {
                    if (userDialog.NotifyIndex != 0)
                        m_queuedCallbacks.Add(new CallbackData(userDialog.NotifyIndex, new CallbackEventData()
                        {
                            EventType = NotifyEventType.Started,
                            EventName = resourceName
                        }));
                    break;
                }
                case EVENT_CALLBACK_TYPE.SOUND_STOPPED:
                {
                    if (userDialog.NotifyIndex != 0)
                        m_queuedCallbacks.Add(new CallbackData(userDialog.NotifyIndex, new CallbackEventData()
                        {
                            EventType = NotifyEventType.Stopped,
                            EventName = resourceName
                        }));
                    break;
                }
                case EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND:
                {
                    // Releases the sound created for this event in CREATE_PROGRAMMER_SOUND.
                    var replacementSound = (PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(parameterPtr,
                        typeof(PROGRAMMER_SOUND_PROPERTIES));
                    FMOD.Sound sound = new FMOD.Sound();
                    sound.handle = replacementSound.sound;
                    sound.release();
                    break;
                }
                case EVENT_CALLBACK_TYPE.DESTROYED:
                {
                    // Last callback for the instance. A sound that never played, or was stopped
                    // before it did, sent no SOUND_STOPPED, so Stopped is queued here too; an ID
                    // already dropped is ignored.
                    if (userDialog.NotifyIndex != 0)
                        m_queuedCallbacks.Add(new CallbackData(userDialog.NotifyIndex, new CallbackEventData()
                        {
                            EventType = NotifyEventType.Stopped,
                            EventName = resourceName
                        }));
                    // It frees the handles allocated in PlayDialogInternal, so user data must not
                    // be read after this.
                    ResourceHandle.Free();
                    userHandle.Free();

                    break;
                }
            }

            return FMOD.RESULT.OK;
        }

        public static void PlayOneShot(string eventName)
        {
            FMODUnity.RuntimeManager.PlayOneShot(eventName);
        }

        /// <summary>
        /// Plays a positioned one-shot with its Surface parameter set; releasing right after start
        /// lets it finish before it is freed.
        /// </summary>
        public static void PlayOneShot(string eventName, UnityEngine.Vector3 position, int surfaceType)
        {
            EventInstance instance = FMODUnity.RuntimeManager.CreateInstance(eventName);

            instance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(position));
            instance.setParameterByName("Surface", surfaceType);

            instance.start();
            instance.release();
        }
        
        public static void GameUpdate()
        {
            // Entries are copied out and the queue cleared before any callback runs, so callbacks
            // that cause new notices do not change the list being walked.
            if (m_queuedCallbacks.Count > 0)
            {
                m_queuedCallbacksCurrent.AddRange(m_queuedCallbacks);
                m_queuedCallbacks.Clear();

                for (int i = 0; i < m_queuedCallbacksCurrent.Count; i++)
                {
                    ParseCallback(m_queuedCallbacksCurrent[i]);
                }

                m_queuedCallbacksCurrent.Clear();
            }
        }
    }
}
