// Stand-in for the FMOD core API (results, sounds opened from the audio table, 3D attributes) and AOT's MonoPInvokeCallback (plain, for running the game's scripts without FMOD).
using System;
using System.Collections.Generic;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE, ERR_EVENT_NOTFOUND, ERR_FILE_NOTFOUND }

    [Flags]
    public enum MODE : uint { DEFAULT = 0, CREATESTREAM = 0x80 }

    public struct CREATESOUNDEXINFO { }

    public struct VECTOR { public float x, y, z; }

    public struct ATTRIBUTES_3D { public VECTOR position; }

    /// <summary>Maps the IntPtr handles the API hands out to the objects behind them.</summary>
    internal static class Handles
    {
        private static readonly Dictionary<IntPtr, object> s_objects = new Dictionary<IntPtr, object>();
        private static long s_next;

        public static IntPtr Add(object o) { var h = new IntPtr(++s_next); s_objects[h] = o; return h; }
        public static T Get<T>(IntPtr h) where T : class { object o; return s_objects.TryGetValue(h, out o) ? o as T : null; }
        public static void Remove(IntPtr h) { s_objects.Remove(h); }
    }

    /// <summary>A loaded sound: an entry of the audio table and its length.</summary>
    internal class SoundData
    {
        public string Name;
        public float Length;
        public MODE Mode;
    }

    public struct Sound
    {
        public IntPtr handle;

        public RESULT release()
        {
            if (Handles.Get<SoundData>(handle) == null) return RESULT.ERR_INVALID_HANDLE;
            Handles.Remove(handle);
            return RESULT.OK;
        }
    }

    /// <summary>The core system. Sounds are opened by name from the audio table that the host registered.</summary>
    public struct System
    {
        public RESULT createSound(string name_or_data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            sound = new Sound();
            float length;
            if (name_or_data == null || !Studio.System.s_audioTable.TryGetValue(name_or_data, out length))
                return RESULT.ERR_FILE_NOTFOUND;
            sound.handle = Handles.Add(new SoundData { Name = name_or_data, Length = length, Mode = mode });
            return RESULT.OK;
        }

        public RESULT createStream(string name_or_data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            return createSound(name_or_data, mode | MODE.CREATESTREAM, ref exinfo, out sound);
        }
    }
}

namespace AOT
{
    /// <summary>Marks a static method that native code calls back. Nothing to do without AOT.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
