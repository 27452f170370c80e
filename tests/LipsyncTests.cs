using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using HolyGoshDarn;
using LanleRex;
using ObvoLin.Audio;
using ObvoLin.DialogSystem;
using ObvoLin.Lipsync;
using Spine;
using Spine.Unity;
using UnityEngine;
using Xunit;

// Jobs 11-14: lip-sync data, TextGrid files, speaking with lip movement, looking at targets.
public class LipsyncTests
{
    /// <summary>
    /// Engine state is static, so each test starts from a reset.
    /// </summary>
    public LipsyncTests() { Engine.Reset(); }

    // The rig's placeholder data: a head with an eye-center point, two pupils each pulled by a look-at
    // constraint toward the "look" bone, a "face" skin, and the mouth and expression animations.
    static SkeletonDataAsset Rig() => ScriptableObject.Load<SkeletonDataAsset>(a =>
    {
        // The head sits 2 above the root and the look bone 0.5 above the head, at (0, 2.5). The
        // pupils sit 0.3 to either side.
        a.bones.AddRange(new[] { Bone("root", null, 0, 0), Bone("head", "root", 0, 2), Bone("look", "head", 0, 0.5f), Bone("pupilL", "head", -0.3f, 0.5f), Bone("pupilR", "head", 0.3f, 0.5f) });
        a.slots.AddRange(new[] { new SlotData { Name = "eyes", Bone = "head" }, new SlotData { Name = "pupilL", Bone = "pupilL" }, new SlotData { Name = "pupilR", Bone = "pupilR" } });
        a.transformConstraints.Add(new TransformConstraintData { Name = "lookL", Target = "look", OffsetX = -0.3f, Bones = new[] { "pupilL" } });
        a.transformConstraints.Add(new TransformConstraintData { Name = "lookR", Target = "look", OffsetX = 0.3f, Bones = new[] { "pupilR" } });
        a.skins.Add("face");
        // The eye-center point is 0.5 above the head, so the eye center is at (0, 2.5). The
        // freckle exists only in the "face" skin.
        a.points.Add(new PointData { Slot = "eyes", Name = "eyes", Y = 0.5f });
        a.points.Add(new PointData { Skin = "face", Slot = "eyes", Name = "freckle" });
        foreach (var n in new[] { "rest", "A", "B", "O", "smile" }) a.animations.Add(new Spine.Animation { Name = n, Duration = 0.25f });
    });

    static BoneData Bone(string name, string parent, float x, float y) => new BoneData { Name = name, Parent = parent, X = x, Y = y };

    static LipsyncTarget Target() => ScriptableObject.Load<LipsyncTarget>(t =>
    {
        // Lip ids map to mouth animations: 6 rest, 10 A, 2 B, 3 O.
        t.Lips = new[] { (6, "rest"), (10, "A"), (2, "B"), (3, "O") }.Select(l => new LipsyncTarget.Lip { lip = (byte)l.Item1, animation = l.Item2 }).ToArray();
        t.Expressions = new[] { new LipsyncTarget.Expression { id = 1, animation = "smile" } };
        t.Pupils = new[] { "pupilL", "pupilR" };
        t.PupilControllers = new[] { "lookL", "lookR" };
        t.EyeCenter = "eyes";
        // The look bone is placed 0.2 from the eye center toward the target or dart direction.
        t.EyeCenterMultiplier = 0.2f;
        t.PreviewSkins = new[] { "face" };
    });

    // Under an inactive parent, so Awake runs once the fields are set.
    static T Child<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    static LipsyncActor Face(Transform parent, DialogActor container)
    {
        var go = new GameObject("face");
        // The face is built inactive so the LipsyncActor's Awake finds its skeleton and targets
        // already set.
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        var skeleton = go.AddComponent<SkeletonAnimationPP>();
        skeleton.skeletonDataAsset = Rig();
        var face = go.AddComponent<LipsyncActor>();
        Scene.Set(face, "m_skeleton", skeleton);
        Scene.Set(face, "m_targets", new[] { Target() });
        // The container is optional. The second face in the switching test is registered by id
        // instead.
        if (container) Scene.Set(face, "_actor", container);
        go.SetActive(true);
        return face;
    }

    // A scene with the audio manager and one GameActor whose primary lipsync actor is a face.
    static (GameActor actor, LipsyncActor face, DialogActor dialogActor) BuildActor()
    {
        var voice = ScriptableObject.Load<SpeakerType>(s => Scene.Set(s, "m_3dEventName", "event:/Voice"));
        var dialogActor = ScriptableObject.Load<DialogActor>(d => Scene.Set(d, "_speakerType", voice));
        var root = new GameObject("scene");
        // The scene stays inactive until the actor's references are set, so the actor starts with
        // them.
        root.SetActive(false);
        Scene.Audio(root, voice);
        var actor = Child<GameActor>(root.transform, "actor");
        var face = Face(actor.transform, dialogActor);
        Scene.Set(actor, "m_actorRef", dialogActor);
        Scene.Set(actor, "m_primaryLipsyncActor", face);
        root.SetActive(true);
        Engine.Frame();
        return (actor, face, dialogActor);
    }

    static AudioManagerInternal.DialogPlayData Line(string key, float length, LipsyncedAudio lipsync)
    {
        return new AudioManagerInternal.DialogPlayData { Reference = Scene.Line(key, length, lipsync), SpeakerTypeInt = -1, Volume = 1f };
    }

    static LipsyncedAudio Clip()
    {
        var clip = ScriptableObject.CreateInstance<LipsyncedAudio>();
        // Keys are (frame, lip): A at 0, B at 9, O at 18. At 30 frames a second, B shows from 0.3
        // s and O from 0.6 s.
        clip.AddLips(18, 3);
        clip.AddLips(0, 10);
        clip.AddLips(9, 2);
        // The smile starts at frame 3 with a 0.1 s mix. Its 0.8 pupil size gives a scale of 1.3.
        clip.AddExpression(3, 1, 0.8f, 0.1f);
        return clip;
    }

    static SkeletonAnimationPP Skel(LipsyncActor a) => a.GetComponent<SkeletonAnimationPP>();
    static string Track(LipsyncActor a, int track) => Skel(a).state.GetCurrent(track)?.Animation.Name;
    static string Mouth(LipsyncActor a) => Track(a, LipsyncBehaviour.LipsyncTrack);
    static (float, float) Pos(LipsyncActor a, string bone)
    {
        var b = Skel(a).skeleton.FindBone(bone);
        return (MathF.Round(b.WorldX, 3), MathF.Round(b.WorldY, 3));
    }

    static List<string> MouthsWhile(LipsyncActor face, int frames, float delta)
    {
        var seen = new List<string> { Mouth(face) };
        for (var i = 0; i < frames; i++)
        {
            Engine.Frame(delta);
            if (Mouth(face) != seen[^1]) seen.Add(Mouth(face));
        }
        return seen;
    }

    // Job 11
    [Fact]
    public void AuthoredLipKeysAreFoundByPlaybackTime()
    {
        var clip = ScriptableObject.CreateInstance<LipsyncedAudio>();
        clip.AddLips(15, 3);
        clip.AddLips(0, 10);
        // Adding a key on an existing frame returns that key unchanged, so frame 0 keeps lip 10
        // and the list stays sorted by frame.
        Assert.Same(clip.LipList[0], clip.AddLips(0, 99));
        Assert.Equal(new byte[] { 10, 3 }, clip.LipList.Select(l => l.LipID));

        clip.OnStartLipsync();
        var shown = new List<byte>();
        // 0.2 s is still on frame 0's key, so it shows nothing new. Jumping back from 0.9 s to 0.1
        // s shows lip 10 again.
        foreach (var t in new[] { 0f, 0.2f, 0.5f, 0.9f, 0.1f })
            if (clip.ShouldUpdateLips(t, out var i)) shown.Add(clip.GetLipsByte(i));
        Assert.Equal(new byte[] { 10, 3, 10 }, shown);
    }

    [Fact]
    public void ExpressionsStartAtTheirFrameAndHoldUntilTheNext()
    {
        var clip = ScriptableObject.CreateInstance<LipsyncedAudio>();
        // A length of 5 makes frame 15 fall inside this expression, so adding at 15 returns it
        // instead of adding a new one.
        clip.AddExpression(10, 1, 1f, 0f).Length = 5;
        clip.AddExpression(30, 2, 1f, 0f);
        Assert.Same(clip.ExpressionList[0], clip.AddExpression(15, 3, 1f, 0f));

        // -1 means no expression is shown yet. Frame 10 begins between 0.1 s and 0.6 s.
        Assert.False(clip.ShouldUpdateExpression(0.1f, -1, out _));
        Assert.True(clip.ShouldUpdateExpression(0.6f, -1, out var i));
        Assert.Equal(0, i);
        Assert.False(clip.ShouldUpdateExpression(0.9f, i, out _));
        Assert.True(clip.ShouldUpdateExpression(1.1f, i, out i));
        Assert.Equal(1, i);
        // An empty clip reports 255 as its last lip.
        Assert.Equal(255, ScriptableObject.CreateInstance<LipsyncedAudio>().GetLastLipsByte());
    }

    // Job 12
    [Fact]
    public void ReadsTheTiersOfAPraatTextGrid()
    {
        var path = Path.GetTempFileName();
        File.WriteAllLines(path, new[]
        {
            "File type = \"ooTextFile\"", "Object class = \"TextGrid\"", "", "xmin = 0 ", "xmax = 1.2 ", "tiers? <exists> ", "size = 2 ", "item []: ",
            "    item [1]:", "        class = \"IntervalTier\" ", "        name = \"words\" ", "        xmin = 0 ", "        xmax = 1.2 ", "        intervals: size = 1 ",
            "        intervals [1]:", "            xmin = 0 ", "            xmax = 1.2 ", "            text = \"hello\" ",
            "    item [2]:", "        class = \"IntervalTier\" ", "        name = \"phones\" ", "        xmin = 0 ", "        xmax = 1.2 ", "        intervals: size = 2 ",
            "        intervals [1]:", "            xmin = 0 ", "            xmax = 0.35 ", "            text = \"\" ",
            "        intervals [2]:", "            xmin = 0.35 ", "            xmax = 1.2 ", "            text = \"AA1\" ",
        });
        var culture = CultureInfo.CurrentCulture;
        // German formatting uses a decimal comma, so this checks that "1.2" and "0.35" are read
        // independently of the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var grid = new TextGrid(path);
            Assert.True(grid.parse_file());
            var phones = grid.GetTier("phones");
            Assert.Equal((1.2f, "hello", 2), (grid.XMax, grid.GetTier("words").Intervals[0].Text, phones.Intervals.Length));
            Assert.Equal(("", "AA1", 0.35f), (phones.Intervals[0].Text, phones.Intervals[1].Text, phones.Intervals[1].XMin));
            Assert.Null(grid.GetTier("syllables"));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            File.Delete(path);
        }
        // Once the file is deleted, parsing reports failure instead of throwing.
        Assert.False(new TextGrid(path).parse_file());
    }

    // Job 13: the line's lip keys drive the mouth track; its expression, the expression track and the pupils.
    [Fact]
    public void GameActorSpeaksWithLipMovement()
    {
        var (_, face, dialogActor) = BuildActor();
        var audio = dialogActor.PlayDialog(Line("line1", 1f, Clip()));

        // 30 frames of 0.05 s are 1.5 s, past the 1 s line, so the audio has finished.
        Assert.Equal(new[] { "rest", "A", "B", "O" }, MouthsWhile(face, 30, 0.05f));
        Assert.True(audio.isFinished);
        var expression = Skel(face).state.GetCurrent(LipsyncBehaviour.ExpressionTrack);
        Assert.Equal(("smile", 0.1f), (expression.Animation.Name, expression.MixDuration));
        Assert.Equal(1.3f, Skel(face).skeleton.FindBone("pupilR").ScaleX, 3);
    }

    [Fact]
    public void LineWithoutLipsyncDataAlternatesTwoMouthsEveryTenthOfASecond()
    {
        var (_, face, dialogActor) = BuildActor();
        // Without lip data the mouth alternates B and A every 0.1 s, for as long as the line
        // lasts.
        dialogActor.PlayDialog(Line("line2", 0.5f, null));
        var mouths = new List<string>();
        for (var i = 0; i < 4; i++)
        {
            Engine.Frame(0.1f);
            mouths.Add(Mouth(face));
        }
        Assert.Equal(new[] { "B", "A", "B", "A" }, mouths);
    }

    [Fact]
    public void SwitchingLipsyncActorMovesMouthAndVoice()
    {
        var (actor, face, dialogActor) = BuildActor();
        var other = Face(actor.transform, null);
        // The second face is placed at x = 5, so the voice's 3D position shows which face is
        // speaking.
        other.transform.position = new Vector3(5f, 0f, 0f);
        dialogActor.RegisterLipsyncActor(1, other);
        Engine.Frame();
        var audio = dialogActor.PlayDialog(Line("line3", 1f, Clip()));
        Engine.Frame(0.05f);

        dialogActor.SetCurrentLipsyncActor(1);
        audio.instance.get3DAttributes(out var at);
        Assert.Equal(5f, at.position.x);
        MouthsWhile(face, 30, 0.05f);
        // The first face stays on the last mouth it showed before the switch. The second face
        // carries on to O.
        Assert.Equal(("A", "O"), (Mouth(face), Mouth(other)));

        // Id 7 was never registered, so the actor falls back to its primary face.
        dialogActor.SetCurrentLipsyncActor(7);
        Assert.Same(face, actor.currentLipsyncActor);
    }

    [Fact]
    public void EditorPreviewScrubsAClipOnAnUnplayedRig()
    {
        // With play mode off on the engine, the editor preview path is used.
        Application.isPlaying = false;
        var prefab = new GameObject("prefab");
        prefab.SetActive(false);
        var face = Face(prefab.transform, null);
        var target = Target();
        var clip = Clip();

        face.InitializeFromEditor(target);
        // The preview skin carries the attachments of the target's preview skins, including the
        // freckle.
        Assert.Equal("preview", Skel(face).skeleton.Skin.Name);
        Assert.NotNull(Skel(face).skeleton.GetAttachment("eyes", "freckle"));
        face.UpdatePreviewEditor(clip, 0.35f, true);
        face.UpdateLipsyncEditor(0.1f, true);
        Assert.Equal(("B", "smile", 1.3f), (Mouth(face), Track(face, LipsyncBehaviour.ExpressionTrack), Skel(face).skeleton.FindBone("pupilL").ScaleX));
        face.UpdatePreviewEditor(clip, 0f, true);
        Assert.Equal("A", Mouth(face));
        face.SetLipsEditor(3, true);
        Assert.Equal("O", Mouth(face));

        // Resetting the preview clears the mouth track and returns the pupils to scale 1.
        face.ResetPreview(true);
        face.UpdateLipsyncEditor(0f, true);
        Assert.Equal((null, 1f), (Mouth(face), Skel(face).skeleton.FindBone("pupilL").ScaleX));
    }

    // A seek past the blends of a timed expression and a timed dart shows where they end: pupil size
    // 0.8 (scale 1.3) and the look bone 0.2 below the eye center.
    [Fact]
    public void PreviewSeekPastTimedFramesShowsTheirEnd()
    {
        Application.isPlaying = false;
        var prefab = new GameObject("prefab");
        prefab.SetActive(false);
        var face = Face(prefab.transform, null);
        var clip = Clip();
        // Making the expression non-instant with a 3-frame length makes it blend. The dart at
        // frame 3 also runs 3 frames, so a seek to 1 s lands past both.
        clip.ExpressionList[0].SetInstant = false;
        clip.ExpressionList[0].Length = 3;
        var dart = clip.AddEyeDart(3);
        dart.Length = 3;
        dart.Direction = new Vector2(0f, -1f);

        face.InitializeFromEditor(Target());
        face.UpdatePreviewEditor(clip, 1f, true);
        face.UpdateLipsyncEditor(0f, true);
        Assert.Equal((1.3f, (0f, 2.3f)), (Skel(face).skeleton.FindBone("pupilL").ScaleX, Pos(face, "look")));
    }

    // Job 14: the eye center is at (0, 2.5); the look bone goes 0.2 from it toward the target and the
    // pupils follow it with their offsets.
    [Fact]
    public void ActorLooksAtItsTargetAndADartOverridesIt()
    {
        var (_, face, dialogActor) = BuildActor();
        // The target is level with the eye center, so the look bone moves 0.2 to the right. The
        // left pupil then sits at 0.2 − 0.3 = −0.1.
        dialogActor.LookPrimary(new Vector3(10f, 2.5f, 0f));
        Engine.Frame();
        Assert.Equal((0.2f, 2.5f), Pos(face, "look"));
        Assert.Equal((-0.1f, 2.5f), Pos(face, "pupilL"));

        // A forced downward dart overrides the target and puts the look bone 0.2 below the eye
        // center.
        face.LookDart(new Vector2(0f, -1f), true);
        Engine.Frame();
        Assert.Equal((0f, 2.3f), Pos(face, "look"));

        dialogActor.ResetLookTargets();
        Engine.Frame();
        Assert.Equal((-0.3f, 2.5f), Pos(face, "pupilL"));

        // A rebuilt skeleton has new bones and constraints, which the look-at finds again.
        Skel(face).Initialize(true);
        dialogActor.LookPrimary(new Vector3(10f, 2.5f, 0f));
        Engine.Frame();
        Assert.Equal((0.2f, 2.5f), Pos(face, "look"));
    }

    [Theory]
    [InlineData(false, 2.5f)]
    [InlineData(true, 2.3f)]
    public void UnforcedDartEndsAfterASecondWithoutSpeech(bool force, float lookY)
    {
        var (_, face, dialogActor) = BuildActor();
        dialogActor.LookPrimary(new Vector3(10f, 2.5f, 0f));
        // The dart holds for the first 0.5 s in both cases. After 2 s in total, an unforced dart
        // has given way to the target at 2.5, while a forced one stays at 2.3.
        face.LookDart(new Vector2(0f, -1f), force);
        Engine.Frame(0.5f);
        Assert.Equal(2.3f, Pos(face, "look").Item2);
        for (var i = 0; i < 3; i++) Engine.Frame(0.5f);
        Assert.Equal(lookY, Pos(face, "look").Item2);
    }
}
