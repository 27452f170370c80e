// Stand-in for the FMOD for Unity integration: RuntimeManager, RuntimeUtils, EventRef/BankRef (plain, for running the game's scripts without FMOD).
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : Attribute { }

    public static class RuntimeUtils
    {
        public static FMOD.ATTRIBUTES_3D To3DAttributes(Vector3 position)
        {
            return new FMOD.ATTRIBUTES_3D { position = new FMOD.VECTOR { x = position.x, y = position.y, z = position.z } };
        }

        public static FMOD.ATTRIBUTES_3D To3DAttributes(GameObject go, Rigidbody2D rigidbody2D)
        {
            return To3DAttributes(go.transform.position);
        }
    }

    /// <summary>
    /// The integration's entry point. Its component, created on first use, runs the Studio system
    /// once a frame on the frame loop (unscaled time, as audio keeps real time).
    /// The host fills what the banks would hold with AddAudioTableEntry and AddEvent.
    /// </summary>
    public class RuntimeManager : MonoBehaviour
    {
        private static RuntimeManager s_instance;

        public static FMOD.Studio.System StudioSystem { get { return new FMOD.Studio.System(); } }
        public static FMOD.System CoreSystem { get { return new FMOD.System(); } }

        private static void EnsureRunning()
        {
            if (!s_instance)
                s_instance = new GameObject("FMOD.UnityIntegration.RuntimeManager").AddComponent<RuntimeManager>();
        }

        private void Update()
        {
            FMOD.Studio.System.Update(Time.unscaledDeltaTime);
        }

        public static EventInstance CreateInstance(string path)
        {
            EnsureRunning();
            return FMOD.Studio.System.Create(path);
        }

        public static void PlayOneShot(string path)
        {
            var instance = CreateInstance(path);
            instance.start();
            instance.release();
        }

        /// <summary>The instance's 3D position follows the transform every frame.</summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody2D rigidBody2D = null)
        {
            var d = instance.data;
            if (d == null) return;
            d.Attached = transform;
            d.Attributes = RuntimeUtils.To3DAttributes(transform.position);
        }

        public static Bus GetBus(string path)
        {
            return FMOD.Studio.System.GetBus(path);
        }

        /// <summary>The bank is loading until the next frame.</summary>
        public static void LoadBank(string bankName, bool loadSamples = false)
        {
            EnsureRunning();
            if (!FMOD.Studio.System.s_banks.ContainsKey(bankName)) FMOD.Studio.System.s_banks.Add(bankName, false);
        }

        public static void UnloadBank(string bankName)
        {
            FMOD.Studio.System.s_banks.Remove(bankName);
        }

        public static bool AnyBankLoading()
        {
            return FMOD.Studio.System.s_banks.ContainsValue(false);
        }

        // Host side: what the built banks would hold, and what a host reads back.

        /// <summary>A sound of the audio table that programmer instruments look up by key.</summary>
        public static void AddAudioTableEntry(string key, float lengthSeconds)
        {
            FMOD.Studio.System.s_audioTable[key] = lengthSeconds;
        }

        /// <summary>An event's output bus and its own length (an event with a programmer sound lasts as long as the sound).</summary>
        public static void AddEvent(string path, string bus, float lengthSeconds)
        {
            FMOD.Studio.System.s_events[path] = new KeyValuePair<string, float>(bus, lengthSeconds);
        }

        public static bool HasBankLoaded(string bankName)
        {
            bool ready;
            return FMOD.Studio.System.s_banks.TryGetValue(bankName, out ready) && ready;
        }

        /// <summary>The live instances of an event.</summary>
        public static EventInstance[] GetInstances(string path)
        {
            return FMOD.Studio.System.s_instances.FindAll(d => d.Path == path).ConvertAll(d => new EventInstance(d.Handle)).ToArray();
        }
    }
}
