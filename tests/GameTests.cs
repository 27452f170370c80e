/*
 * Each test builds a small object tree with its root inactive, wires the components' public fields
 * (and private ones through Scene.Set), then activates the root so the components come alive with
 * every reference already in place. Time is driven through Engine.Frame, Scene.Run or the bounded
 * RunUntil loop. The assertions then read back positions, animation names, alpha values, flags or
 * text that the components produced. Shared state is reset in the constructor, and vectors are
 * compared with a small tolerance through Near.
 */
using System;
using System.Collections.Generic;
using LanleRex;
using ObvoLin.Audio;
using ObvoLin.DialogSystem;
using ObvoLin.Lipsync;
using ObvoLin.Pathfinding;
using ObvoLin.Quests;
using Spine;
using Spine.Unity;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The game's scenes (bird attack, intro menu, triggers, actor movement) and localized subtitles,
/// built as a scene file would hold them and run on the frame loop.
/// </summary>
public class GameTests
{
    public GameTests()
    {
        // xUnit creates a new GameTests instance for every test method, so this reset runs before
        // each test.
        Engine.Reset();
    }

    /// <summary>
    /// Steps frames until the condition holds, stopping after 1000 frames so that a component that
    /// never gets there fails the assertion instead of hanging the run. The condition is checked
    /// again after the loop, so it must still hold on the frame where the loop stopped.
    /// </summary>
    static void RunUntil(Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++)
            Engine.Frame();
        Assert.True(done());
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Compares by distance with a 0.001 tolerance because positions come out of float
        // arithmetic; for example, (3, 1.0004, 0) passes against (3, 1, 0).
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
    }

    // Bird attack (job 15) --------------------------------------------------------------------

    class BirdScene
    {
        /// <summary>
        /// References kept so that the tests can drive the attack and read its results back.
        /// </summary>
        public FugleJonas Jonas;
        public LanleRex.Player Player;
        public SkeletonAnimationPP Bird;
        public SpriteRenderer Shadow;

        /// <summary>
        /// Name of the animation currently on track 0, the only track that the assertions inspect.
        /// </summary>
        public string animation => Bird.state.GetCurrent(0).Animation.Name;
    }

    /// <summary>
    /// Camera at x 0, bird points at (-10, 6) and (10, 6), the player at playerX with its attack
    /// point one unit up, and a ground line flat left of 0 and rising to y 4 at x 20.
    /// </summary>
    static BirdScene BuildBird(float playerX)
    {
        // The root stays inactive until every field below is set, so FugleJonas never starts with
        // missing references.
        var root = new GameObject("Scene");
        root.SetActive(false);
        var s = new BirdScene();
        s.Player = Scene.Child(root, "LanleRex", new Vector3(playerX, 0f, 0f)).AddComponent<LanleRex.Player>();
        s.Player.Cam = Scene.Child(root, "Camera").AddComponent<Camera>();
        // For playerX 3 this point is (3, 1, 0), the position where the tests expect the bird to
        // stop for the kill.
        s.Player.AttackPoint = Scene.Child(s.Player.gameObject, "AttackPoint", new Vector3(playerX, 1f, 0f)).transform;
        // A polyline: flat from x -20 to 0, then rising 4 over 20 units. At x 10 it is at y 2 with
        // slope 0.2, and at x -10 it is at y 0. The shadow theory below relies on these values.
        s.Player.Ground = new[] { new Vector2(-20f, 0f), new Vector2(0f, 0f), new Vector2(20f, 4f) };
        s.Bird = Scene.Child(root, "Jonas").AddComponent<SkeletonAnimationPP>();
        // The skeleton has a mouth bone one unit above its root and three animations. KILL lasts 1
        // s, which is why the bird is still at the player 0.9 s into it.
        s.Bird.skeletonDataAsset = ScriptableObject.Load<SkeletonDataAsset>(d =>
        {
            d.bones.Add(new BoneData { Name = "root" });
            d.bones.Add(new BoneData { Name = "mouth", Parent = "root", Y = 1f });
            d.animations.Add(new Spine.Animation { Name = "Dive", Duration = 0.5f });
            d.animations.Add(new Spine.Animation { Name = "KILL", Duration = 1f });
            d.animations.Add(new Spine.Animation { Name = "Fly", Duration = 0.5f });
        });
        s.Shadow = Scene.Child(root, "Shadow").AddComponent<SpriteRenderer>();
        s.Jonas = root.AddComponent<FugleJonas>();
        s.Jonas.LanleRex = s.Player;
        s.Jonas.Animation = s.Bird;
        s.Jonas.StartPoint = Scene.Child(root, "Start", new Vector3(-10f, 6f, 0f)).transform;
        s.Jonas.EndPoint = Scene.Child(root, "End", new Vector3(10f, 6f, 0f)).transform;
        s.Jonas.Shadow = s.Shadow;
        s.Jonas.MouthBoneName = "mouth";
        s.Jonas.ShadowScaleMin = new Vector2(0.5f, 0.5f);
        s.Jonas.ShadowScaleMax = new Vector2(1f, 1f);
        s.Jonas.ShadowAlphaMinMax = new Vector2(0.2f, 0.8f);
        s.Jonas.ShadowMaxDistance = 5f;
        root.SetActive(true);
        // Runs one frame after activation, before any test calls Attack.
        Engine.Frame();
        return s;
    }

    [Fact]
    public void BirdDiveKillsALivingPlayerThenFliesAwayAfterKill()
    {
        // With playerX 3 the player is to the right of the camera at x 0, so the bird enters from
        // EndPoint.
        var s = BuildBird(3f);
        s.Jonas.Attack();

        RunUntil(() => s.Player.isDead);
        Assert.Equal("KILL", s.animation);
        Near(new Vector3(3f, 1f, 0f), s.Bird.transform.position);

        // The bird waits at the player until the one-second KILL has played.
        Scene.Run(0.9f);
        Near(new Vector3(3f, 1f, 0f), s.Bird.transform.position);

        // A player on the right: in through EndPoint, out through StartPoint.
        RunUntil(() => !s.Bird.gameObject.activeSelf);
        // After the kill the bird leaves through StartPoint at (-10, 6), switches to Fly, and is
        // deactivated together with its shadow.
        Near(new Vector3(-10f, 6f, 0f), s.Bird.transform.position);
        Assert.Equal("Fly", s.animation);
        Assert.False(s.Shadow.gameObject.activeSelf);
    }

    /// <summary>
    /// The first attack kills the player. The second finds the player already dead, so at the
    /// attack point the bird goes straight to Fly, and one frame later it is already more than 0.1
    /// units away, with no one-second KILL pause.
    /// </summary>
    [Fact]
    public void BirdMissesADeadPlayerAndFliesOnAtOnce()
    {
        var s = BuildBird(3f);
        s.Jonas.Attack();
        RunUntil(() => !s.Bird.gameObject.activeSelf);
        Assert.True(s.Player.isDead);

        s.Jonas.Attack();
        RunUntil(() => s.animation == "Fly");
        Near(new Vector3(3f, 1f, 0f), s.Bird.transform.position);
        Engine.Frame();
        Assert.True((new Vector3(3f, 1f, 0f) - s.Bird.transform.position).magnitude > 0.1f);
        Assert.True(s.Player.isDead);
    }

    /// <summary>
    /// For playerX -3 the bird starts at StartPoint (-10) with ScaleX 1. For playerX 3 it starts at
    /// EndPoint (10) with ScaleX -1. The shadow sits on the ground straight below: at x 10 that is
    /// y 2, tilted atan(4/20) = 11.3099 degrees; at x -10 it is y 0 with no tilt.
    /// </summary>
    [Theory]
    [InlineData(-3f, -10f, 1f, 0f, 0f)]
    [InlineData(3f, 10f, -1f, 2f, 11.3099f)]
    public void BirdStartsOnThePlayersSideWithItsShadowOnTheGroundBelow(float playerX, float startX, float scaleX, float shadowY, float shadowAngle)
    {
        var s = BuildBird(playerX);
        s.Jonas.Attack();

        Near(new Vector3(startX, 6f, 0f), s.Bird.transform.position);
        Assert.Equal(scaleX, s.Bird.skeleton.ScaleX);
        Assert.True(s.Shadow.gameObject.activeSelf);
        Near(new Vector3(startX, shadowY, 0f), s.Shadow.transform.position);
        // Checked to three decimal places.
        Assert.Equal(shadowAngle, s.Shadow.transform.eulerAngles.z, 3);
    }

    /// <summary>
    /// Runs 0.2 s into the dive, then calls Attack again. No frame runs between the call and the
    /// check, so the check shows only that the call itself did not move the bird back to a start
    /// point.
    /// </summary>
    [Fact]
    public void BirdAttackInProgressCannotBeRestarted()
    {
        var s = BuildBird(3f);
        s.Jonas.Attack();
        Scene.Run(0.2f);
        var pos = s.Bird.transform.position;

        s.Jonas.Attack();
        Near(pos, s.Bird.transform.position);
    }

    // Intro and overlay menu (job 16) ---------------------------------------------------------

    static IntroMenu BuildMenu()
    {
        // Every group and every text starts fully transparent, so any alpha found above zero was
        // raised by the menu itself.
        var root = new GameObject("Intro");
        root.SetActive(false);
        var m = root.AddComponent<IntroMenu>();
        m.Group = Scene.Child(root, "Group").AddComponent<CanvasGroup>();
        m.EndGroup = Scene.Child(root, "End").AddComponent<CanvasGroup>();
        m.DeadGroup = Scene.Child(root, "Dead").AddComponent<CanvasGroup>();
        m.HowToPlay = Scene.Child(root, "HowToPlay").AddComponent<CanvasGroup>();
        m.Group.alpha = m.EndGroup.alpha = m.DeadGroup.alpha = m.HowToPlay.alpha = 0f;
        m.Title = Scene.Child(m.Group.gameObject, "Title").AddComponent<TMP_Text>();
        m.Hint = Scene.Child(m.Group.gameObject, "Hint").AddComponent<TMP_Text>();
        m.Dead1 = Scene.Child(m.DeadGroup.gameObject, "Dead1").AddComponent<TMP_Text>();
        m.Dead2 = Scene.Child(m.DeadGroup.gameObject, "Dead2").AddComponent<TMP_Text>();
        foreach (var t in new[] { m.Title, m.Hint, m.Dead1, m.Dead2 })
            t.color = new Color(1f, 1f, 1f, 0f);
        root.SetActive(true);
        return m;
    }

    [Fact]
    public void IntroShowsTitleThenHintAndIsReadyAtFiveSeconds()
    {
        var m = BuildMenu();
        // The group is already at 1 before DoStart, having been raised when the object became
        // active.
        Assert.Equal(1f, m.Group.alpha);

        // Timeline from DoStart: the title is still at 0 at 1.9 s, between 0.9 and 0.99 at 4.9 s,
        // and at 1 with isReady set at 5.1 s. At that point the hint has barely begun, and it is
        // fully shown by 8.1 s.
        m.DoStart();
        Scene.Run(1.9f);
        Assert.Equal(0f, m.Title.color.a);
        Scene.Run(3f);
        Assert.False(m.isReady);
        Assert.InRange(m.Title.color.a, 0.9f, 0.99f);
        Scene.Run(0.2f);
        Assert.True(m.isReady);
        Assert.Equal(1f, m.Title.color.a);
        Assert.InRange(m.Hint.color.a, 0f, 0.1f);
        Scene.Run(3f);
        Assert.Equal(1f, m.Hint.color.a);
    }

    /// <summary>
    /// From DoDead: the panel is half in at 1 s and full by 3.5 s; Dead1 is half in at 3.5 s and
    /// Dead2 at 6.5 s; everything is opaque by 8.5 s. The values are compared to one decimal place.
    /// </summary>
    [Theory]
    [InlineData(1f, 0.5f, 0f, 0f)]
    [InlineData(3.5f, 1f, 0.5f, 0f)]
    [InlineData(6.5f, 1f, 1f, 0.5f)]
    [InlineData(8.5f, 1f, 1f, 1f)]
    public void DeathPanelFadesInThenItsTwoLines(float seconds, float group, float dead1, float dead2)
    {
        var m = BuildMenu();
        m.DoDead();
        Scene.Run(seconds);

        Assert.Equal(group, m.DeadGroup.alpha, 1);
        Assert.Equal(dead1, m.Dead1.color.a, 1);
        Assert.Equal(dead2, m.Dead2.color.a, 1);
    }

    /// <summary>
    /// Alpha is 1 at once and through 19.9 s, 0.5 at 21 s and 0 by 22.1 s, which fits a fade of
    /// about two seconds starting at 20 s.
    /// </summary>
    [Theory]
    [InlineData(0f, 1f)]
    [InlineData(19.9f, 1f)]
    [InlineData(21f, 0.5f)]
    [InlineData(22.1f, 0f)]
    public void HowToPlayShowsAtOnceAndFadesOutAfterTwentySeconds(float seconds, float alpha)
    {
        var m = BuildMenu();
        m.DoHowToPlay();
        Scene.Run(seconds);

        Assert.Equal(alpha, m.HowToPlay.alpha, 1);
    }

    [Fact]
    public void IntroClosesOnlyOnce()
    {
        var m = BuildMenu();
        // Close on a fresh menu hides the group. After the alpha is set back to 1, a second Close
        // leaves it alone.
        m.Close();
        Assert.Equal(0f, m.Group.alpha);

        m.Group.alpha = 1f;
        m.Close();
        Assert.Equal(1f, m.Group.alpha);
    }

    // Triggers (job 17) -----------------------------------------------------------------------

    [Fact]
    public void CameraTriggerMovesTheCameraOnFirstEntryOnly()
    {
        var root = new GameObject("Scene");
        root.SetActive(false);
        var trigger = Scene.Child(root, "Trigger").AddComponent<CameraTrigger>();
        // The trigger object is given a Collider2D of its own next to the trigger component.
        trigger.gameObject.AddComponent<Collider2D>();
        trigger.Cam = Scene.Child(root, "Camera").AddComponent<Camera>();
        trigger.Position = Scene.Child(root, "CameraPoint", new Vector3(5f, 2f, -10f)).transform;
        root.SetActive(true);
        var player = new GameObject("LanleRex").AddComponent<Collider2D>();

        // SendMessage calls the trigger's enter handler directly with the player collider, with no
        // physics step involved.
        trigger.gameObject.SendMessage("OnTriggerEnter2D", player);
        Near(new Vector3(5f, 2f, -10f), trigger.Cam.transform.position);

        // The camera is moved away first, so a second move on re-entry would show up as a change
        // from zero.
        trigger.Cam.transform.position = Vector3.zero;
        trigger.gameObject.SendMessage("OnTriggerExit2D", player);
        trigger.gameObject.SendMessage("OnTriggerEnter2D", player);
        Near(Vector3.zero, trigger.Cam.transform.position);
    }

    /// <summary>
    /// Records every PlayDialog request and returns null. All other speaker calls do nothing.
    /// </summary>
    class Speaker : IDialogSpeaker
    {
        public List<AudioManagerInternal.DialogPlayData> Played = new List<AudioManagerInternal.DialogPlayData>();

        public AudioManagerInternal.DialogAudioReference PlayDialog(AudioManagerInternal.DialogPlayData r)
        {
            Played.Add(r);
            return null;
        }

        public void StopDialog(AudioManagerInternal.DialogAudioReference r) { }
        public void StopDialog() { }
        public void ConversationStarted(ConversationController c) { }
        public void ConversationFinished(ConversationController c) { }
        public void RegisterLipsyncActor(int id, LipsyncBehaviour a) { }
        public void UnregisterLipsyncActor(int id) { }
        public void SetCurrentLipsyncActor(int id) { }
        public ILookTarget lookTarget => null;
    }

    [Fact]
    public void DialogTriggerPlaysItsLineThroughTheActorOnce()
    {
        var speaker = new Speaker();
        var actor = ScriptableObject.CreateInstance<DialogActor>();
        actor.Register(speaker);
        var go = new GameObject("Trigger");
        go.SetActive(false);
        var trigger = go.AddComponent<DialogTrigger>();
        trigger.LanleRex = actor;
        trigger.Reference = ScriptableObject.CreateInstance<DialogReference>();
        go.SetActive(true);

        // A null collider still sets off the line. The second enter shows that it plays only once,
        // with the trigger's own reference, as 2D audio at volume 1.
        go.SendMessage("OnTriggerEnter2D", null);
        go.SendMessage("OnTriggerEnter2D", null);

        var played = Assert.Single(speaker.Played);
        Assert.Same(trigger.Reference, played.Reference);
        Assert.True(played.is2d);
        Assert.Equal(1f, played.Volume);
    }

    // Actor movement reporting (job 18) -------------------------------------------------------

    static GameActor BuildActor()
    {
        var go = new GameObject("Actor");
        go.SetActive(false);
        var actor = go.AddComponent<GameActor>();
        // The Agent is placed into the actor's private m_meshAgent field before activation.
        Scene.Set(actor, "m_meshAgent", go.AddComponent<Agent>());
        go.SetActive(true);
        // Runs one frame before the test moves the actor.
        Engine.Frame();
        return actor;
    }

    /// <summary>
    /// Shifts the transform and then runs a frame, so each frame sees exactly perFrame of
    /// displacement.
    /// </summary>
    static void Move(GameActor actor, Vector3 perFrame, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            actor.transform.position += perFrame;
            Engine.Frame();
        }
    }

    [Fact]
    public void ActorReportsItsAgentRunningThenStopping()
    {
        var actor = BuildActor();
        Assert.False(actor.isMoving);

        // At 60 frames a second, 0.1 units a frame is 6 units a second, above the running
        // threshold of 4. The direction is the normalized XZ displacement, (1, 0).
        Move(actor, new Vector3(0.1f, 0f, 0f), 10);
        Assert.True(actor.isMoving);
        Assert.True(actor.isRunning);
        Assert.Equal(new Vector2(1f, 0f), actor.movementDirection);

        // A single frame without displacement is enough to report the actor as stopped, with a
        // zero direction.
        Move(actor, Vector3.zero, 1);
        Assert.False(actor.isMoving);
        Assert.Equal(Vector2.zero, actor.movementDirection);
    }

    /// <summary>
    /// Per frame at 60 fps: (0, 0.02) in XZ is 1.2 units a second, so moving but not running.
    /// (-0.05, 0.05) has length 0.0707, which is 4.24 a second, so running. Motion only in y does
    /// not count as moving and leaves a zero direction.
    /// </summary>
    [Theory]
    [InlineData(0f, 0f, 0.02f, true, false)]
    [InlineData(-0.05f, 0f, 0.05f, true, true)]
    [InlineData(0f, 0.5f, 0f, false, false)]
    public void AgentCountsMotionInTheXZPlaneAndRunsFromFourUnitsASecond(float x, float y, float z, bool moving, bool running)
    {
        var actor = BuildActor();
        Move(actor, new Vector3(x, y, z), 3);

        Assert.Equal(moving, actor.isMoving);
        Assert.Equal(running, actor.isRunning);
        // Unity's Vector2 == compares approximately, so the normalized (-0.7071, 0.7071) can match
        // the reported direction.
        Assert.True(new Vector2(x, z).normalized == actor.movementDirection);
    }

    [Fact]
    public void ManualDirectionWinsOverTheAgentUntilTheActorsNextUpdate()
    {
        var actor = BuildActor();
        // The manual direction counts as movement immediately. After the actor's next frame, the
        // agent's idle state takes over again.
        actor.SetMovementDirection(new Vector2(0f, 1f));
        Assert.True(actor.isMoving);

        Engine.Frame();
        Assert.False(actor.isMoving);
    }

    // Localized subtitles (issue 7) -----------------------------------------------------------

    static string ShowSubtitle(Subtitle subtitle)
    {
        var go = new GameObject("Subtitle");
        go.SetActive(false);
        var view = go.AddComponent<SubtitleText>();
        var text = Scene.Child(go, "Text").AddComponent<TMP_Text>();
        // The TMP_Text goes into the view's private m_text field, which is where Show writes the
        // line.
        Scene.Set(view, "m_text", text);
        go.SetActive(true);
        view.Show(subtitle, 1);
        return text.text;
    }

    [Fact]
    public void LocalizedNodeSubtitleShowsTheTablesText()
    {
        var node = new ConversationNode(1, Vector2.zero, null);
        node.LocalizedText = ScriptableObject.Load<TextReference>(t => t.Key = "intro_line_1");

        var shown = ShowSubtitle(new Subtitle { Localized = node.hasLocalizedText, Text = node.dialogText });

        // The node's localized flag and dialogText are passed to the subtitle, and what appears is
        // the table text for the node's key.
        Assert.Equal("Something is circling above the trees.", shown);
    }

    /// <summary>
    /// Localized text is looked up, and a key missing from the table is shown as the key itself.
    /// Non-localized text is shown as given, even when it matches a key.
    /// </summary>
    [Theory]
    [InlineData(true, "bird_warning", "Look out, the bird is diving!")]
    [InlineData(true, "no_such_key", "no_such_key")]
    [InlineData(false, "intro_line_2", "intro_line_2")]
    public void SubtitleLooksUpOnlyLocalizedKeysAndShowsMissingKeysAsThemselves(bool localized, string text, string shown)
    {
        Assert.Equal(shown, ShowSubtitle(new Subtitle { Localized = localized, Text = text }));
    }

    // Quests (issue 7) ----------------------------------------------

    [Fact]
    public void DialogSystemStartSetsEveryQuestBackToInactive()
    {
        var quests = ScriptableObject.Load<QuestLookup>(q => q.Quests = new[]
        {
            new QuestLookup.Quest { Name = "Escape", State = QuestState.Complete },
            new QuestLookup.Quest { Name = "Hide", State = QuestState.Active },
        });
        var go = new GameObject("DialogSystem");
        go.SetActive(false);
        var system = go.AddComponent<DialogSystem>();
        system.Database = ScriptableObject.CreateInstance<ConversationDatabase>();
        system.Quests = quests;
        go.SetActive(true);

        // Activating the DialogSystem sets both the Complete and the Active quest back to
        // Inactive.
        Assert.All(quests.Quests, q => Assert.Equal(QuestState.Inactive, q.State));
    }

}
