/*
 * Input is driven by setting axis values on player 0 and stepping frames. The tests then check
 * which conversation nodes were entered, what cursor clicks returned, which device and keyboard
 * layout InputWrapper reports, how pads rumble, and which button prompts ButtonMapping produces.
 * InputWrapper and ButtonMapping are used through static members, and the constructor resets that
 * shared state before each test so nothing leaks between tests. Reply tests share BuildDialog's
 * conversation, and device tests connect joysticks by hardware GUID and then mark one as last
 * used. The rumble timings assume 60 frames a second: 30 frames is half of a one-second curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObvoLin.DialogSystem;
using ObvoLin.Input;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Action = RewiredConsts.Action;

/// <summary>
/// Player input: choosing a reply by UI input or cursor, the tracked device and keyboard layout,
/// rumble and button prompts, on the Rewired stand-in the host drives.
/// </summary>
public class InputTests
{
    /// <summary>
    /// Hardware GUIDs used to connect joysticks. In the tests, PsGuid maps to Playstation, while
    /// XboxGuid and OtherGuid both map to XBox.
    /// </summary>
    const string PsGuid = "c3ad3cad-c7cf-4ca8-8c2e-e3df8d9960bb";
    const string XboxGuid = "d74a350e-fe8b-4e9e-bbcd-efff16d34115";
    const string OtherGuid = "00000000-0000-0000-0000-000000000001";

    public InputTests()
    {
        // These resets run before every test: they end any conversation, stop any rumble and clear
        // forced PlayStation prompts left by an earlier test.
        Engine.Reset();
        ReInput.Reset();
        DialogSystemInternal.StopAllConversations(true);
        InputWrapper.StopVibrateController();
        ButtonMapping.SetForcePS(false);
    }

    static Player Player0 => ReInput.players.GetPlayer(0);

    /// <summary>Presses a button (or pushes an axis) for one frame, then lets go.</summary>
    static void Press(int action, float value = 1f)
    {
        // The value is held for exactly one frame and then released without another frame, so the
        // next frame sees the release. On UIVertical, -1 is down and 1 is up.
        Player0.SetAxis(action, value);
        Engine.Frame();
        Player0.SetAxis(action, 0f);
    }

    // Choosing a reply -------------------------------------------------------------------------

    class Dialog
    {
        public Conversation Conversation;
        public ConversationController Controller;
        public ResponseMenu Menu;
        /// <summary>
        /// Reads the menu's private pool of reply items, which the first reply test shows to be in
        /// display order.
        /// </summary>
        public List<ResponseMenuItem> Items => Scene.Get<List<ResponseMenuItem>>(Menu, "m_responseItemInstances");
        /// <summary>
        /// The tests use this as "node was reached".
        /// </summary>
        public bool Entered(int node) => Conversation.GetSimStatus(node, false);
    }

    /// <summary>
    /// A response menu (reply template, skip buttons) and a conversation whose first node asks
    /// the player, who takes part, to choose Left (node 1), Right (node 2) or Back (node 3); node 2
    /// offers the one reply Onward (node 3). Runs until the replies are shown.
    /// </summary>
    static Dialog BuildDialog()
    {
        var ui = new GameObject("UI");
        ui.SetActive(false);
        var menu = new DialogUI(ui).Menu;
        // The player actor is flagged through its private m_isPlayer field.
        var player = ScriptableObject.Load<DialogActor>(a => Scene.Set(a, "m_isPlayer", true));
        var conversation = ScriptableObject.Load<Conversation>(c =>
        {
            Scene.Set(c, "m_conversationID", 7);
            Scene.Set(c, "m_initNode", 0);
            Scene.Set(c, "m_participants", new List<DialogActor> { player });
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Which way?", 1f), Scene.Node(c, 1, "Left.", 1f), Scene.Node(c, 2, "Right.", 1f), Scene.Node(c, 3, "Back.", 1f) };
            // choicePreset 0 selects configuration ID 0 (Left, Right, Back) for node 0, and preset
            // 1 selects ID 1 (Onward) for node 2, matching the IDs set below.
            Scene.Set(c.Nodes[0], "m_addChoice", new AddChoiceSetting { choicePreset = 0 });
            Scene.Set(c.Nodes[0], "m_waitForChoice", true);
            var choices = new[] { ("Left", 1), ("Right", 2), ("Back", 3) }.Select(x => new DialogChoice { Text = x.Item1, TargetNodeID = x.Item2 }).ToArray();
            Scene.Set(c.Nodes[2], "m_addChoice", new AddChoiceSetting { choicePreset = 1 });
            var onward = new[] { new DialogChoice { Text = "Onward", TargetNodeID = 3 } };
            Scene.Set(c, "m_choiceConfigurations", new[] { new DialogChoiceConfiguration { ID = 0, Choices = choices }, new DialogChoiceConfiguration { ID = 1, Choices = onward } });
        });
        var system = Scene.Child(ui, "DialogSystem").AddComponent<ObvoLin.DialogSystem.DialogSystem>();
        system.Database = ScriptableObject.Load<ConversationDatabase>(d => d.Conversations.Add(conversation));
        ui.SetActive(true);
        // One frame lets the dialog system set up before the conversation starts. The frame after
        // StartConversation brings up the replies.
        Engine.Frame();

        Assert.True(DialogSystemInternal.StartConversation(conversation, out var controller));
        Engine.Frame();
        return new Dialog { Conversation = conversation, Controller = controller, Menu = menu };
    }

    [Fact]
    public void PlayersUIInputChoosesAReplyAndTheConversationMovesToItsTarget()
    {
        // The selection starts on the first reply, so one step down reaches Right. The extra frame
        // after the submit lets the conversation move on.
        var d = BuildDialog();
        Assert.Equal(new[] { "Left", "Right", "Back" }, d.Items.Select(i => Scene.Get<TMP_Text>(i, "m_Text").text));

        Press(Action.UIVertical, -1f);   // down: Left -> Right
        Press(Action.UISubmit);
        Engine.Frame();

        Assert.True(d.Entered(2));
        Assert.False(d.Entered(1) || d.Entered(3));
    }

    [Fact]
    public void NavigationWrapsAroundTheRepliesAndAHeldButtonActsOnce()
    {
        var d = BuildDialog();
        // Up from the first reply goes to the last; holding down moves only one step.
        Press(Action.UIVertical, 1f);
        // Holding down for three frames moves only one step, from Back to Left. The button has to
        // be released before the next step registers.
        Player0.SetAxis(Action.UIVertical, -1f);
        Scene.Frames(3);                       // Back -> Left
        Press(Action.UIVertical, 0f);
        Press(Action.UIVertical, -1f);   // Left -> Right
        Press(Action.UISubmit);
        Engine.Frame();

        Assert.True(d.Entered(2));
        // Node 2's one reply reuses a pooled item, which keeps no links to the hidden ones.
        Engine.Frame();
        // With a single reply, down stays on Onward, so the submit reaches node 3.
        Press(Action.UIVertical, -1f);
        Press(Action.UISubmit);
        Engine.Frame();
        Assert.True(d.Entered(3));
    }

    // An interruption that runs while the replies show neither takes the reply nor jumps to it.
    [Fact]
    public void OnlyTheBranchShowingTheRepliesTakesTheChosenOne()
    {
        var d = BuildDialog();
        // Node 0 is made interruptible and node 4 is added before Interrupt(4) runs while the
        // replies are shown. The one-second run lets the interruption finish.
        Scene.Set(d.Conversation.Nodes[0], "m_canInterrupt", true);
        d.Conversation.Nodes.Add(Scene.Node(d.Conversation, 4, "Hey!", 0.5f, 1));
        d.Controller.Interrupt(4);
        Press(Action.UIVertical, -1f);   // Left -> Right
        Press(Action.UISubmit);
        Scene.Run(1f);

        Assert.True(d.Entered(1));
        Assert.True(d.Entered(2));
    }

    // Cursor clicks on UI ----------------------------------------------------------------------

    [Fact]
    public void ClickingAReplyChoosesIt()
    {
        var d = BuildDialog();
        // Clicking item 1, Right, returns interaction type 2, enters node 2 after one frame, and
        // shows the UI arrow cursor.
        CursorClickData click = ((ICursorSelectable)d.Items[1]).CursorClicked();
        Engine.Frame();
        Assert.Equal(2, click.interactionType);
        Assert.True(d.Entered(2));
        Assert.Equal((int)ButtonCursorType.UIArrow, ((ICursorSelectable)d.Items[1]).cursorType);
    }

    [Fact]
    public void HoveringAReplySelectsItForTheController()
    {
        var d = BuildDialog();
        // Hovering over Back makes it the current selection, so a plain submit then chooses it.
        d.Items[2].CursorOver();
        Press(Action.UISubmit);
        Engine.Frame();
        Assert.True(d.Entered(3));
    }

    /// <summary>
    /// Records which selectable was clicked and returns interaction type 5, so the test can tell
    /// this handler's result apart from the item's own.
    /// </summary>
    class Handler : MonoBehaviour, ICursorClickHandler
    {
        public ICursorSelectable Clicked;
        public CursorClickData CursorClicked(ICursorSelectable s)
        {
            Clicked = s;
            return new CursorClickData { interactionType = 5 };
        }
    }

    [Fact]
    public void ClickHandlerTakesOverReplyClicksAndSkipAndBlockerClicksCarryTheirData()
    {
        var d = BuildDialog();
        var handler = new GameObject("Handler").AddComponent<Handler>();
        // With a handler in the item's private field, a click returns the handler's data and does
        // not choose Left: node 1 is never entered.
        Scene.Set(d.Items[0], "m_cursorClickHandler", handler);
        Assert.Equal(5, d.Items[0].CursorClicked().interactionType);
        Engine.Frame();
        Assert.Same(d.Items[0], handler.Clicked);
        Assert.False(d.Entered(1));

        // The slow skip button sits on the object held in m_skipSlow. Its click carries the event
        // type set here, 4, and SkipType.Slow as its data.
        var skip = Scene.Get<GameObject>(d.Menu, "m_skipSlow").GetComponent<SkipButton>();
        Scene.Set(skip, "m_cursorEventType", 4);
        CursorClickData skipClick = skip.CursorClicked();
        Assert.Equal(4, skipClick.interactionType);
        Assert.Equal(SkipType.Slow, skipClick.data);

        var group = d.Menu.GetComponent<UISelectionGroup>();
        var blockerObject = new GameObject("Blocker");
        // The blocker joins the menu's selection group on activation. Its click reports
        // interaction type -1.
        blockerObject.SetActive(false);
        var blocker = blockerObject.AddComponent<CursorBlocker>();
        Scene.Set(blocker, "m_selectionGroup", group);
        blockerObject.SetActive(true);
        Assert.Equal(-1, ((ICursorSelectable)blocker).CursorClicked().interactionType);
        Assert.Contains(blocker, Scene.Get<List<ICursorSelectable>>(group, "m_cursorSelectables"));
    }

    // Tracking the player's device and keyboard layout -----------------------------------------

    static InputWrapper StartInput()
    {
        // Runs one frame so the new InputWrapper starts before any device changes.
        var w = new GameObject("Input").AddComponent<InputWrapper>();
        Engine.Frame();
        return w;
    }

    /// <summary>
    /// Layout names of the keyboard maps currently enabled for InputWrapper's player.
    /// </summary>
    static string[] EnabledKeyboardLayouts() =>
        InputWrapper.player.controllers.maps.GetMaps(ControllerType.Keyboard).Where(m => m.enabled).Select(m => m.layoutName).ToArray();

    [Fact]
    public void InputWrapperTracksTheLastUsedDeviceAndTheKeyboardLayout()
    {
        StartInput();
        Assert.Equal(InputWrapper.JoystickType.Keyboard, InputWrapper.lastUsedControllerType);
        int changes = 0;
        // Counts every OnControllerTypeChanged raised during the block. The total of 4 fixes how
        // many of the device and layout switches below raise it.
        InputWrapper.OnControllerTypeChangedDelegate count = () => changes++;
        InputWrapper.OnControllerTypeChanged += count;
        try
        {
            var pad = ReInput.controllers.ConnectJoystick(new Guid(PsGuid), true);
            Assert.True(InputWrapper.hasControllerConnected);
            Player0.controllers.SetLastActiveController(pad);
            Assert.Equal(InputWrapper.JoystickType.Playstation, InputWrapper.lastUsedControllerType);
            Assert.False(InputWrapper.lastUsedKeyboard);

            Player0.controllers.SetLastActiveController(ReInput.controllers.Keyboard);
            Assert.Equal(InputWrapper.JoystickType.Keyboard, InputWrapper.lastUsedControllerType);
            Assert.True(InputWrapper.lastUsedKeyboard);

            ReInput.controllers.DisconnectJoystick(pad);
            Assert.False(InputWrapper.hasControllerConnected);

            InputWrapper.SetKeyboardMap(InputWrapper.KeyboardLayout.AZERTY);
            Assert.Equal(new[] { "AZERTY" }, EnabledKeyboardLayouts());
            InputWrapper.SetKeyboardMap(InputWrapper.KeyboardLayout.AZERTY);   // same layout: no change
            InputWrapper.SetKeyboardMap(InputWrapper.KeyboardLayout.QWERTY);
            Assert.Equal(new[] { "Default" }, EnabledKeyboardLayouts());
            Assert.Equal(4, changes);
        }
        finally
        {
            // Removes the handler and restores QWERTY even when an assertion fails, since both are
            // static and would otherwise carry into other tests.
            InputWrapper.OnControllerTypeChanged -= count;
            if (InputWrapper.keyboardLayout != InputWrapper.KeyboardLayout.QWERTY)
                InputWrapper.SetKeyboardMap(InputWrapper.KeyboardLayout.QWERTY);
        }
    }

    [Theory]
    [InlineData(PsGuid, InputWrapper.JoystickType.Playstation)]
    [InlineData(XboxGuid, InputWrapper.JoystickType.XBox)]
    [InlineData(OtherGuid, InputWrapper.JoystickType.XBox)]
    public void AJoystickPresentAtStartSetsPromptsByItsHardwareGuid(string guid, InputWrapper.JoystickType expected)
    {
        // The joystick is connected before InputWrapper starts, so the prompt style comes from its
        // GUID at startup. An unrecognised GUID falls back to XBox.
        ReInput.controllers.ConnectJoystick(new Guid(guid), false);
        StartInput();
        Assert.True(InputWrapper.hasControllerConnected);
        Assert.Equal(expected, InputWrapper.lastUsedControllerType);
    }

    // Rumble -----------------------------------------------------------------------------------

    static RumbleData Rumble(int group = 0, int priority = 0) => ScriptableObject.Load<RumbleData>(r =>
    {
        r.RumbleGroup = group;
        r.Priority = priority;
        r.IntensityCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
        r.LeftMotor = 1f;
        r.RightMotor = 0.5f;
        r.Time = 1f;
    });

    static Joystick ActivePad(bool vibration = true)
    {
        // Connects a pad with the XboxGuid, with or without vibration support, and makes it the
        // last active controller.
        var pad = ReInput.controllers.ConnectJoystick(new Guid(XboxGuid), vibration);
        Player0.controllers.SetLastActiveController(pad);
        return pad;
    }

    [Fact]
    public void RumbleFollowsItsCurveOnTheLastUsedPadAndStopsAtTheEnd()
    {
        StartInput();
        var pad = ActivePad();
        var cref = InputWrapper.VibrateController(Rumble());
        Assert.True(cref.ShouldPlay);

        Scene.Frames(30);   // half way: the curve is at 0.5
        Assert.Equal(0.5, pad.vibrationLeftMotor, 0.05);
        Assert.Equal(0.25, pad.vibrationRightMotor, 0.05);

        // After 70 frames in total, past 60, the one-second rumble has ended and both motors read
        // 0.
        Scene.Frames(40);
        Assert.Equal(0f, pad.vibrationLeftMotor);
        Assert.Equal(0f, pad.vibrationRightMotor);
        Assert.NotNull(InputWrapper.VibrateController(Rumble(priority: -1)));   // the finished one no longer outranks
    }

    [Fact]
    public void ARumbleAskedForWithItsOwnTimeRunsForThatTime()
    {
        StartInput();
        ActivePad();
        // The explicit 2 s replaces the RumbleData's own 1 s.
        var cref = InputWrapper.VibrateController(Rumble(), 2f);

        Scene.Frames(90);   // past the RumbleData's 1 s
        Assert.True(cref.ShouldPlay);
        // While it runs, a lower-priority rumble in the same group 0 is refused with null.
        Assert.Null(InputWrapper.VibrateController(Rumble(priority: -1)));

        // After 130 frames, more than 120, the two seconds are over.
        Scene.Frames(40);
        Assert.False(cref.ShouldPlay);
        Assert.NotNull(InputWrapper.VibrateController(Rumble(priority: -1)));
    }

    [Theory]
    [InlineData(1, 1, true)]    // lower priority in the same group is refused
    [InlineData(1, 2, false)]   // equal priority plays along
    [InlineData(2, 1, false)]   // other groups do not compete
    public void AHigherPriorityRumbleInTheSameGroupBlocksANewOne(int group, int priority, bool refused)
    {
        // The rumble already playing is group 1 at priority 2. Each row's comment gives the rule
        // it checks.
        StartInput();
        var pad = ActivePad();
        InputWrapper.VibrateController(Rumble(1, 2));
        Assert.Equal(refused, InputWrapper.VibrateController(Rumble(group, priority)) == null);

        // StopVibrateController zeroes the motors at once, without waiting a frame.
        InputWrapper.StopVibrateController();
        Assert.Equal(0f, pad.vibrationLeftMotor);
    }

    [Theory]
    [InlineData("none")]
    [InlineData("keyboard")]
    [InlineData("pad without vibration")]
    public void RumbleNeedsAnActiveVibratingPad(string device)
    {
        StartInput();
        if (device == "keyboard")
            Player0.controllers.SetLastActiveController(ReInput.controllers.Keyboard);
        if (device == "pad without vibration")
            ActivePad(false);

        // With no device, no reference is returned. With the keyboard or a pad that cannot
        // vibrate, a reference comes back but is neither playing nor valid.
        var cref = InputWrapper.VibrateController(Rumble());
        if (device == "none")
        {
            Assert.Null(cref);
            return;
        }
        Assert.False(cref.ShouldPlay);
        Assert.False(cref.isValid());
        Assert.NotNull(InputWrapper.VibrateController(Rumble(priority: -1)));   // not tracked, so it blocks nothing
    }

    // Button prompts ---------------------------------------------------------------------------

    static JoystickButtonMapping Map(string prompt, params string[] guids) => ScriptableObject.Load<JoystickButtonMapping>(m =>
    {
        // A single definition, for Interact. The text form strips the angle brackets, so "<Cross>"
        // becomes "Cross".
        m.Definitions = new[] { new JoystickButtonMapping.JoystickButtonDef { ActionId = Action.Interact, Representation = prompt, TextRepresentation = prompt.Trim('<', '>') } };
        m.GuidStrings = guids.Select(g => new JoystickButtonMapping.GuidStringPairs { GuidString = g }).ToArray();
    });

    static void BuildPrompts()
    {
        var go = new GameObject("Prompts");
        go.SetActive(false);
        var b = go.AddComponent<ButtonMapping>();
        // There is one map per case: the PC default, AZERTY, a GUID-specific map for PsGuid, and
        // defaults for the XBox, PS and Switch styles.
        b.DefaultPCMap = Map("<E>");
        b.AzertyMap = Map("<AZ-E>");
        b.JoystickDefs = new[] { Map("<Cross>", PsGuid) };
        b.DefaultXBoxMap = Map("<A>");
        b.DefaultPSMap = Map("<PS-Cross>");
        b.DefaultSwitchMap = Map("<B>");
        go.SetActive(true);
    }

    [Fact]
    public void PromptsFollowTheDeviceThePlayerLastUsed()
    {
        BuildPrompts();
        StartInput();
        Player0.controllers.SetLastActiveController(ReInput.controllers.Keyboard);
        // {18} resolves to the Interact definition, the only action the maps define.
        Assert.Equal("Press <E> to talk", ButtonMapping.SearchAndReplaceAllIds("Press {18} to talk"));
        InputWrapper.SetKeyboardMap(InputWrapper.KeyboardLayout.AZERTY);
        Assert.Equal("Press <AZ-E> to talk", ButtonMapping.SearchAndReplaceAllIds("Press {18} to talk"));
        InputWrapper.SetKeyboardMap(InputWrapper.KeyboardLayout.QWERTY);

        // A pad whose GUID appears in JoystickDefs uses that map, "<Cross>", rather than
        // DefaultPSMap.
        var pad = ReInput.controllers.ConnectJoystick(new Guid(PsGuid), true);
        Player0.controllers.SetLastActiveController(pad);
        Assert.Equal("Press <Cross> to talk", ButtonMapping.SearchAndReplaceAllIds("Press {18} to talk"));
        Assert.Equal("Cross", ButtonMapping.GetTextRepresentationForAction(Action.Interact));
    }

    [Theory]
    [InlineData("{18} and {99}", "<E> and ")]   // unknown action: empty
    [InlineData("{go}on", "{goon")]             // not a number: kept without its '}'
    [InlineData("a}b", "ab")]                   // stray '}' dropped
    public void PromptTokensAreReplacedByActionId(string text, string expected)
    {
        BuildPrompts();
        Assert.Equal(expected, ButtonMapping.SearchAndReplaceAllIds(text));
    }

    [Theory]
    [InlineData(false, null, "<E>")]            // no device yet: PC map
    [InlineData(false, OtherGuid, "<E>")]       // unknown pad: PC map
    [InlineData(false, PsGuid, "<Cross>")]      // forcing ignored outside a development build
    [InlineData(true, PsGuid, "<PS-Cross>")]    // forced PlayStation style in a development build
    public void ForcedPadStylesApplyOnlyInADevelopmentBuild(bool devBuild, string guid, string expected)
    {
        BuildPrompts();
        if (guid != null)
            Player0.controllers.SetLastActiveController(ReInput.controllers.ConnectJoystick(new Guid(guid), true));
        // The development-build flag and the forced PS style are both set after the device, and
        // the prompt is read from the Interact sprite tag. Forcing is requested only for the
        // PsGuid rows.
        Debug.isDebugBuild = devBuild;
        ButtonMapping.SetForcePS(guid == PsGuid);
        Assert.Equal(expected, ButtonMapping.GetSpriteTagForAction(Action.Interact));
    }
}
