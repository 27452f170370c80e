/*
 * Drives the dialog audio layer through a simulated FMOD runtime and frame clock, and checks what
 * each call leaves in event instances, banks, buses and listener callbacks. The constructor resets
 * the engine, registers the voice events on the GameLoop dialog bus and builds a scene whose
 * speaker voices m_actor. Say plays a line through that actor, and Listen records the
 * notifications the returned reference raises. Scene.Run and Scene.Frames advance time, so each
 * assertion reads the state after a known number of simulated seconds or frames. The engine state
 * is shared, so every instance starts from Engine.Reset and the assembly runs tests one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;
using FMODUnity;
using ObvoLin.Audio;
using ObvoLin.DialogSystem;
using UnityEngine;
using Xunit;

// Jobs 9-10: voicing a line, banks, buses and one-shots.
public class AudioTests
{
    /// <summary>
    /// Voice3D and Voice2D are the two events of the first speaker type, and Other2D is the only
    /// event of the second, so the event that plays shows which lookup entry was used.
    /// </summary>
    const string Voice3D = "event:/Dialog/Voice3D", Voice2D = "event:/Dialog/Voice2D", Other2D = "event:/Dialog/Other2D";

    DialogActor m_actor;
    DialogSpeaker m_speaker;
    /// <summary>
    /// m_voice is lookup entry 0 and m_other is entry 1, in the order they are passed to
    /// Scene.Audio.
    /// </summary>
    SpeakerType m_voice, m_other;

    // The audio manager with a lookup of two speaker types, and a speaker in the scene that voices a
    // DialogActor of the first type. Voice events go out through the GameLoop bus.
    public AudioTests()
    {
        Engine.Reset();
        // Stopping everything on the master bus clears instances left by an earlier test, so
        // instance counts start at zero.
        RuntimeManager.GetBus("bus:/").stopAllEvents(STOP_MODE.IMMEDIATE);
        // Both voice events sit under the GameLoop bus, which PauseGameLoop and
        // StopAllGameLoopAudio act on in the bank test.
        RuntimeManager.AddEvent(Voice3D, "bus:/GameLoop/Dialog", 0);
        RuntimeManager.AddEvent(Voice2D, "bus:/GameLoop/Dialog", 0);
        m_voice = ScriptableObject.Load<SpeakerType>(s => { Scene.Set(s, "m_2dEventName", Voice2D); Scene.Set(s, "m_3dEventName", Voice3D); });
        m_other = ScriptableObject.Load<SpeakerType>(s => Scene.Set(s, "m_2dEventName", Other2D));
        m_actor = ScriptableObject.Load<DialogActor>(d => Scene.Set(d, "_speakerType", m_voice));

        var root = new GameObject("scene");
        // The root stays inactive while the audio lookup and the speaker are wired, and is
        // activated only once m_actor is set on the speaker; one frame then lets the components
        // start.
        root.SetActive(false);
        Scene.Audio(root, m_voice, m_other);
        // The speaker starts at (2, 1, 0); the first test moves it to check that the voice
        // follows.
        m_speaker = Scene.Child(root, "speaker", new Vector3(2, 1, 0)).AddComponent<DialogSpeaker>();
        Scene.Set(m_speaker, "m_actor", m_actor);
        root.SetActive(true);
        Scene.Frames(1);
    }

    AudioManagerInternal.DialogAudioReference Say(DialogReference line, float startTime = 0, float volume = 1)
    {
        // SpeakerTypeInt -1, with is2d left false, lets the actor's own SpeakerType choose the
        // event, so lines from Say play as Voice3D.
        return m_actor.PlayDialog(new AudioManagerInternal.DialogPlayData { Reference = line, SpeakerTypeInt = -1, Volume = volume, StartTime = startTime });
    }

    // What the reference's listener hears, as "Started name" / "Stopped name finished".
    static List<string> Listen(AudioManagerInternal.DialogAudioReference r)
    {
        var heard = new List<string>();
        // The suffix is read when the callback fires, so a Stopped entry ends in "finished" only
        // if the reference was already marked finished before listeners were told.
        Scene.Set(r, "onNotify", new AudioManagerInternal.EventNotifyDelegate(cb => heard.Add(cb.EventType + " " + cb.EventName + (r.isFinished ? " finished" : ""))));
        return heard;
    }

    [Fact]
    public void ActorVoicesLineOnItsSpeakerUntilItsLengthHasPlayed()
    {
        // With a single variation, GetReference can only return hello_01, which lasts 1.5 s.
        var combo = ScriptableObject.Load<DialogReferenceCombo>(c => { c.Type = DialogReferenceCombo.RandomType.RandomNoRepeat; c.Variations = new[] { Scene.Line("hello_01", 1.5f) }; });

        var audio = Say(combo, volume: 0.8f);
        var heard = Listen(audio);
        Assert.Single(RuntimeManager.GetInstances(Voice3D));
        audio.instance.getVolume(out float volume);
        Assert.Equal(0.8f, volume);
        // The speaker moves after the line has started, so this checks that the instance's 3D
        // position is kept in step with the speaker rather than fixed at start.
        m_speaker.transform.position = new Vector3(5, 0, 0);
        Scene.Run(1f);
        audio.instance.get3DAttributes(out var at);
        Assert.Equal(5f, at.position.x);
        Assert.Equal(new[] { "Started hello_01" }, heard);
        Assert.False(audio.isFinished);
        Assert.InRange(audio.GetPlaybackTime(), 0.95f, 1.05f);

        // A total of 1.6 s passes the 1.5 s length, so the line stops, the reference is finished
        // and the instance is released.
        Scene.Run(0.6f);
        Assert.Equal(new[] { "Started hello_01", "Stopped hello_01 finished" }, heard);
        Assert.True(audio.isFinished);
        Assert.False(audio.instance.isValid());
    }

    [Fact]
    public void BanksLoadBusesPauseAndStopOneShotsPlayOnce()
    {
        // Music starts loaded so that the queued unload has something to remove. The queue acts
        // only when FlushBanks runs, and loading finishes one frame later.
        RuntimeManager.LoadBank("Music");
        AudioManagerInternal.AddBankToLoad(new AudioManagerInternal.BankData { BankName = "Dialog", LoadSamples = true });
        AudioManagerInternal.AddBankToUnload(new AudioManagerInternal.BankData { BankName = "Music" });
        AudioManagerInternal.FlushBanks();
        Assert.True(AudioManagerInternal.anyBankLoading);
        Scene.Frames(1);
        Assert.False(AudioManagerInternal.anyBankLoading);
        Assert.True(RuntimeManager.HasBankLoaded("Dialog"));
        Assert.False(RuntimeManager.HasBankLoaded("Music"));

        // Steps goes to the Effects bus, outside GameLoop, so it still plays while the game loop
        // is paused.
        RuntimeManager.AddEvent("event:/Steps", "bus:/Effects", 0.5f);
        var audio = Say(Scene.Line("hello_02", 2f));
        AudioManagerInternal.PauseGameLoop(true);
        // The last argument becomes the Surface parameter (3), and the position's y is 2.
        AudioManagerInternal.PlayOneShot("event:/Steps", new Vector3(1, 2, 0), 3);
        var steps = RuntimeManager.GetInstances("event:/Steps").Single();
        steps.getParameterByName("Surface", out float surface);
        steps.get3DAttributes(out var at);
        Assert.Equal((3f, 2f), (surface, at.position.y));
        // After a second paused from its first frame, the voice has not advanced at all, while the
        // one-shot has played out and released itself.
        Scene.Run(1f);
        Assert.Equal(0f, audio.GetPlaybackTime());
        Assert.Empty(RuntimeManager.GetInstances("event:/Steps"));

        AudioManagerInternal.PauseGameLoop(false);
        Scene.Run(0.5f);
        // Only the 0.5 s after unpausing counts toward playback time.
        Assert.InRange(audio.GetPlaybackTime(), 0.45f, 0.55f);
        AudioManagerInternal.StopAllGameLoopAudio();
        Scene.Frames(1);
        Assert.True(audio.isFinished);
    }

    [Fact]
    public void RandomNoRepeatPlaysEveryVariationBeforeAnyRepeats()
    {
        // Five rounds of four picks each must contain all four variations, so no variation comes
        // back before the rest have played.
        var variations = Enumerable.Range(0, 4).Select(i => Scene.Line("var_" + i, 1f)).ToArray();
        var combo = ScriptableObject.Load<DialogReferenceCombo>(c => { c.Type = DialogReferenceCombo.RandomType.RandomNoRepeat; c.Variations = variations; });

        for (int round = 0; round < 5; round++)
            Assert.Equal(variations.ToHashSet(), Enumerable.Range(0, 4).Select(_ => combo.GetReference()).ToHashSet());
    }

    [Fact]
    public void ListComboStartsAtSecondVariationAndWraps()
    {
        var variations = Enumerable.Range(0, 3).Select(i => Scene.Line("list_" + i, 1f)).ToArray();
        var combo = ScriptableObject.Load<DialogReferenceCombo>(c => { c.Type = DialogReferenceCombo.RandomType.List; c.Variations = variations; });

        // The list begins at index 1, not 0, and wraps after the last entry: 1, 2, 0, 1.
        Assert.Equal(new[] { 1, 2, 0, 1 }, Enumerable.Range(0, 4).Select(_ => System.Array.IndexOf(variations, combo.GetReference())));
    }

    // StartOffset is the start time as a percentage of the length; past the end the line is over at once.
    [Theory]
    [InlineData(3f, 25f, false)]
    [InlineData(20f, 100f, true)]
    public void StartTimeStartsThatFarIntoTheLine(float startTime, float percent, bool overAtOnce)
    {
        // With a 12 s line, a 3 s start gives StartOffset 3 / 12 = 25 % and a playback time of 3
        // s. A 20 s start is capped at 100 %, gives a playback time of 12 s, and the line is
        // finished within two frames.
        var audio = Say(Scene.Line("long_" + startTime, 12f), startTime);
        audio.instance.getParameterByName("StartOffset", out float offset);
        Assert.Equal(percent, offset);
        Assert.Equal(12f * percent / 100, audio.GetPlaybackTime(), 3);
        Scene.Frames(2);
        Assert.Equal(overAtOnce, audio.isFinished);
    }

    [Fact]
    public void NewLineStopsTheOneBeforeAndStopEndsItEarly()
    {
        var first = Say(Scene.Line("first", 10f));
        var heard = Listen(first);
        Scene.Run(0.5f);
        var second = Say(Scene.Line("second", 10f));
        Scene.Frames(1);
        Assert.Equal(new[] { "Started first", "Stopped first finished" }, heard);
        // A second line on the same actor stops the first at once; the first line's Stopped notice
        // arrives already finished, and its instance is invalid.
        Assert.False(first.instance.isValid());
        Assert.False(second.isFinished);

        // StopDialog ends the line long before its 10 s, leaving no Voice3D instance.
        m_actor.StopDialog(second);
        Scene.Frames(1);
        Assert.True(second.isFinished);
        Assert.Empty(RuntimeManager.GetInstances(Voice3D));

        // A line whose sound no loaded table holds never plays, and is finished all the same.
        var missing = Say(ScriptableObject.Load<DialogReference>(r => { r.FMODName = "missing"; r.DialogLength = 1f; }));
        Scene.Frames(2);
        Assert.True(missing.isFinished);
    }

    [Fact]
    public void MuteRestoresTheVolumeBeforeIt()
    {
        var audio = Say(Scene.Line("quiet", 5f), volume: 0.6f);
        audio.Mute(true);
        // The second Mute(true) must not replace the saved volume with 0, or unmuting would stay
        // silent; 0.6 comes back.
        audio.Mute(true);
        audio.instance.getVolume(out float muted);
        audio.Mute(false);
        audio.instance.getVolume(out float restored);
        Assert.Equal((0f, 0.6f), (muted, restored));
    }

    // Without a SpeakerType the index picks from the lookup, and an index outside it falls back to entry 0.
    [Theory]
    [InlineData(1, Other2D)]
    [InlineData(7, Voice2D)]
    public void SpeakerIndexPicksTheEventFromTheLookup(int speakerType, string expectedEvent)
    {
        // is2d selects the 2D event of the lookup entry at index SpeakerTypeInt.
        var data = new AudioManagerInternal.DialogPlayData { Reference = Scene.Line("indexed", 1f), SpeakerTypeInt = speakerType, is2d = true, Volume = 1 };

        Assert.True(AudioManagerInternal.PlayDialog(data, m_speaker.gameObject, new AudioManagerInternal.DialogAudioReference()));
        Assert.Single(RuntimeManager.GetInstances(expectedEvent));
        // A default DialogPlayData with no reference, together with a null audio reference, makes
        // PlayDialog return false.
        Assert.False(AudioManagerInternal.PlayDialog(new AudioManagerInternal.DialogPlayData(), m_speaker.gameObject, null));
    }

    [Fact]
    public void QueuingTheOppositeCancelsAPendingBankChange()
    {
        AudioManagerInternal.AddBankToLoad(new AudioManagerInternal.BankData { BankName = "Cave" });
        AudioManagerInternal.AddBankToUnload(new AudioManagerInternal.BankData { BankName = "Cave" });
        // Cave is queued to load and then unload, and Forest the reverse. After the flush only the
        // later request of each pair takes effect, so Cave stays unloaded and Forest ends up
        // loaded.
        AudioManagerInternal.AddBankToUnload(new AudioManagerInternal.BankData { BankName = "Forest" });
        AudioManagerInternal.AddBankToLoad(new AudioManagerInternal.BankData { BankName = "Forest" });
        AudioManagerInternal.FlushBanks();
        Scene.Frames(1);
        Assert.Equal((false, true), (RuntimeManager.HasBankLoaded("Cave"), RuntimeManager.HasBankLoaded("Forest")));
    }
}
