// Stand-in for the FMOD Studio API: event instances on a timeline, programmer sounds from the audio table, buses, banks (plain, for running the game's scripts without FMOD).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }

    /// <summary>
    /// Only two states exist in this stub, and start sets PLAYING at once; FMOD also has STARTING,
    /// SUSTAINING and STOPPING, and reports STARTING until its next update.
    /// </summary>
    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    public enum EVENT_CALLBACK_TYPE { CREATE_PROGRAMMER_SOUND, SOUND_PLAYED, SOUND_STOPPED, DESTROY_PROGRAMMER_SOUND, DESTROYED }

    public delegate RESULT EVENT_CALLBACK(EVENT_CALLBACK_TYPE type, IntPtr _event, IntPtr parameters);

    [StructLayout(LayoutKind.Sequential)]
    public struct PROGRAMMER_SOUND_PROPERTIES
    {
        public IntPtr sound;
        public int subsoundIndex;
    }

    public struct SOUND_INFO
    {
        public string name_or_data;
        public MODE mode;
        public CREATESOUNDEXINFO exinfo;
        public int subsoundindex;
    }

    internal class InstanceData
    {
        public IntPtr Handle, UserData, Sound, SoundProperties;
        public string Path, Bus;
        public float EventLength, Length, Position, Volume = 1;
        public PLAYBACK_STATE State = PLAYBACK_STATE.STOPPED;
        public bool Released, SoundPlayed;
        public EVENT_CALLBACK Callback;
        public Dictionary<string, float> Parameters = new Dictionary<string, float>();
        public ATTRIBUTES_3D Attributes;
        public Transform Attached;
    }

    public struct EventInstance
    {
        public IntPtr handle;

        public EventInstance(IntPtr ptr) { handle = ptr; }

        internal InstanceData data { get { return Handles.Get<InstanceData>(handle); } }

        public bool isValid() { return data != null; }

        public RESULT start() { var d = data; if (d == null) return RESULT.ERR_INVALID_HANDLE; System.Start(d); return RESULT.OK; }
        /// <summary>
        /// The stop mode is ignored here, so playback always ends at once, whereas FMOD with
        /// ALLOWFADEOUT lets the event fade out first.
        /// </summary>
        public RESULT stop(STOP_MODE mode) { var d = data; if (d == null) return RESULT.ERR_INVALID_HANDLE; System.Stop(d); return RESULT.OK; }

        /// <summary>A released instance is destroyed once it has stopped (at once if it is not playing).</summary>
        public RESULT release()
        {
            var d = data;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            d.Released = true;
            if (d.State == PLAYBACK_STATE.STOPPED) System.Destroy(d);
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state) { var d = data; state = d != null ? d.State : PLAYBACK_STATE.STOPPED; return Result(d); }
        public RESULT setUserData(IntPtr userdata) { var d = data; if (d != null) d.UserData = userdata; return Result(d); }
        public RESULT getUserData(out IntPtr userdata) { var d = data; userdata = d != null ? d.UserData : IntPtr.Zero; return Result(d); }
        public RESULT setCallback(EVENT_CALLBACK callback) { var d = data; if (d != null) d.Callback = callback; return Result(d); }
        public RESULT setVolume(float volume) { var d = data; if (d != null) d.Volume = volume; return Result(d); }
        public RESULT getVolume(out float volume) { var d = data; volume = d != null ? d.Volume : 0; return Result(d); }
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) { var d = data; if (d != null) d.Attributes = attributes; return Result(d); }
        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes) { var d = data; attributes = d != null ? d.Attributes : default; return Result(d); }

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            var d = data;
            if (d != null) d.Parameters[name] = value;
            return Result(d);
        }

        public RESULT getParameterByName(string name, out float value)
        {
            var d = data;
            value = 0;
            if (d == null) return RESULT.ERR_INVALID_HANDLE;
            // In this stub a parameter that was never set reads as ERR_EVENT_NOTFOUND with 0,
            // whereas FMOD returns the event's default value for any parameter the event defines.
            return d.Parameters.TryGetValue(name, out value) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        /// <summary>Milliseconds since the start of the sound.</summary>
        public RESULT getTimelinePosition(out int position)
        {
            var d = data;
            position = d != null ? (int)(d.Position * 1000) : 0;
            return Result(d);
        }

        private static RESULT Result(InstanceData d) { return d != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
    }

    internal class BusData
    {
        public IntPtr Handle;
        public string Path;
        public bool Paused;
    }

    public struct Bus
    {
        public IntPtr handle;

        public RESULT setPaused(bool paused) { var b = Handles.Get<BusData>(handle); if (b != null) b.Paused = paused; return b != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }
        public RESULT getPaused(out bool paused) { var b = Handles.Get<BusData>(handle); paused = b != null && b.Paused; return b != null ? RESULT.OK : RESULT.ERR_INVALID_HANDLE; }

        /// <summary>Stops every instance routed into this bus or a bus below it.</summary>
        public RESULT stopAllEvents(STOP_MODE stopmode)
        {
            var b = Handles.Get<BusData>(handle);
            if (b == null) return RESULT.ERR_INVALID_HANDLE;
            // The stop mode is ignored here too, so every matching instance stops at once with no
            // fade-out.
            foreach (var d in System.s_instances.ToArray())
                if (System.Routes(d.Bus, b.Path)) System.Stop(d);
            return RESULT.OK;
        }
    }

    /// <summary>
    /// The Studio system: what the loaded banks hold (the audio table, event routing and lengths, as
    /// the host registers them through RuntimeManager) and the live instances, which Update moves
    /// along their timelines.
    /// </summary>
    public struct System
    {
        internal static readonly Dictionary<string, float> s_audioTable = new Dictionary<string, float>();
        internal static readonly Dictionary<string, BusData> s_buses = new Dictionary<string, BusData>();
        internal static readonly Dictionary<string, KeyValuePair<string, float>> s_events = new Dictionary<string, KeyValuePair<string, float>>();
        internal static readonly Dictionary<string, bool> s_banks = new Dictionary<string, bool>();
        internal static readonly List<InstanceData> s_instances = new List<InstanceData>();

        public RESULT getSoundInfo(string key, out SOUND_INFO info)
        {
            info = new SOUND_INFO { name_or_data = key, mode = MODE.DEFAULT, subsoundindex = -1 };
            return key != null && s_audioTable.ContainsKey(key) ? RESULT.OK : RESULT.ERR_EVENT_NOTFOUND;
        }

        /// <summary>Events not registered by the host go to the master bus and last no time.</summary>
        internal static EventInstance Create(string path)
        {
            KeyValuePair<string, float> ev;
            // For an unknown path this stub makes an instance on the master bus with no length of
            // its own, whereas FMODUnity's RuntimeManager.CreateInstance throws
            // EventNotFoundException.
            if (!s_events.TryGetValue(path ?? "", out ev)) ev = new KeyValuePair<string, float>("bus:/", 0);
            var d = new InstanceData { Path = path, Bus = ev.Key, EventLength = ev.Value };
            d.Handle = Handles.Add(d);
            s_instances.Add(d);
            return new EventInstance(d.Handle);
        }

        internal static Bus GetBus(string path)
        {
            BusData b;
            // An unknown path makes a new bus in this stub, whereas FMOD's getBus fails for a path
            // that no loaded bank holds and RuntimeManager.GetBus throws BusNotFoundException.
            if (!s_buses.TryGetValue(path, out b))
            {
                s_buses.Add(path, b = new BusData { Path = path });
                b.Handle = Handles.Add(b);
            }
            return new Bus { handle = b.Handle };
        }

        internal static bool Routes(string eventBus, string bus)
        {
            return eventBus == bus || eventBus.StartsWith(bus.EndsWith("/") ? bus : bus + "/");
        }

        /// <summary>
        /// With a callback set, the event's programmer instrument asks it for a sound; a sound it
        /// hands back sets the length, and the event's StartOffset parameter (percent) starts the
        /// timeline that far into it.
        /// </summary>
        internal static void Start(InstanceData d)
        {
            d.State = PLAYBACK_STATE.PLAYING;
            d.Position = 0;
            d.Length = d.EventLength;
            d.SoundPlayed = false;
            if (d.Callback == null) return;

            d.SoundProperties = Marshal.AllocHGlobal(Marshal.SizeOf<PROGRAMMER_SOUND_PROPERTIES>());
            Marshal.StructureToPtr(new PROGRAMMER_SOUND_PROPERTIES { subsoundIndex = -1 }, d.SoundProperties, false);
            // The callback runs synchronously inside start in this stub, whereas FMOD calls event
            // callbacks later from its Studio update, after start has returned.
            d.Callback(EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND, d.Handle, d.SoundProperties);
            d.Sound = Marshal.PtrToStructure<PROGRAMMER_SOUND_PROPERTIES>(d.SoundProperties).sound;
            var sound = Handles.Get<SoundData>(d.Sound);
            if (sound == null) return;

            float offset;
            d.Length = sound.Length;
            d.Position = d.Parameters.TryGetValue("StartOffset", out offset) ? Mathf.Clamp01(offset / 100) * d.Length : 0;
            d.SoundPlayed = true;
            d.Callback(EVENT_CALLBACK_TYPE.SOUND_PLAYED, d.Handle, d.Sound);
        }

        internal static void Stop(InstanceData d)
        {
            if (d.State != PLAYBACK_STATE.PLAYING) return;
            d.State = PLAYBACK_STATE.STOPPED;
            if (d.SoundPlayed)
            {
                d.Callback(EVENT_CALLBACK_TYPE.SOUND_STOPPED, d.Handle, d.Sound);
                d.Callback(EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND, d.Handle, d.SoundProperties);
            }
            if (d.SoundProperties != IntPtr.Zero) Marshal.FreeHGlobal(d.SoundProperties);
            d.SoundProperties = IntPtr.Zero;
            if (d.Released) Destroy(d);
        }

        internal static void Destroy(InstanceData d)
        {
            if (d.Callback != null) d.Callback(EVENT_CALLBACK_TYPE.DESTROYED, d.Handle, IntPtr.Zero);
            s_instances.Remove(d);
            Handles.Remove(d.Handle);
        }

        /// <summary>One frame: attached instances follow their transforms, banks finish loading, and
        /// instances on unpaused buses advance and stop at the end of their length.</summary>
        internal static void Update(float deltaTime)
        {
            foreach (var bank in new List<string>(s_banks.Keys)) s_banks[bank] = true;
            foreach (var d in s_instances.ToArray())
            {
                if (d.Attached) d.Attributes = FMODUnity.RuntimeUtils.To3DAttributes(d.Attached.position);
                if (d.State != PLAYBACK_STATE.PLAYING || IsPaused(d.Bus)) continue;
                d.Position = Mathf.Min(d.Position + deltaTime, d.Length);
                if (d.Position >= d.Length) Stop(d);
            }
        }

        private static bool IsPaused(string eventBus)
        {
            foreach (var b in s_buses.Values)
                if (b.Paused && Routes(eventBus, b.Path)) return true;
            return false;
        }
    }
}
