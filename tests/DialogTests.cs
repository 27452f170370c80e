/*
 * Plays whole conversations through the dialog system on a simulated frame clock, and checks
 * subtitles, the response menu, node status, variables, inventory and logging. Build assembles one
 * scene per test: a conversation with id 1 in a database, a DialogUI whose menu reports to a
 * Listener, the DialogSystem, and a TestConversation pointing at that conversation. BuildVoiced
 * adds an actor with a voice event and a speaker. Tests start the conversation, advance Scene.Run
 * by chosen seconds and check the subtitle or the nodes' shown status either side of the nodes'
 * lengths. The constructor stops every conversation, since that state outlives each test instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FMODUnity;
using ObvoLin;
using ObvoLin.Audio;
using ObvoLin.DialogSystem;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The dialog system as a scene runs it: a database, the subtitle view and response menu, and a
/// TestConversation started by the scene's events, on the frame loop.
/// </summary>
public class DialogTests
{
    public DialogTests()
    {
        Engine.Reset();
        DialogSystemInternal.StopAllConversations(true);
    }

    /// <summary>
    /// Records every callback it receives as one string, in order, so a test can compare the exact
    /// sequence: conversation events by type name, entered nodes, chosen replies, skips and
    /// inventory changes.
    /// </summary>
    class Listener : IConversationListener, IResponseMenuListener, IInventoryListener
    {
        public List<string> Heard = new List<string>();
        public void OnConversationEvent(Conversation c, Conversation.ConversationEventData e) => Heard.Add(e.EventType.ToString());
        public void OnNodeEntered(int nodeID) => Heard.Add("node " + nodeID);
        public void ResponseSelected(DialogChoice c) => Heard.Add("reply " + c.Text);
        public void DialogSkipped(SkipType t) => Heard.Add("skipped " + t);
        public void OnItemRecieved(InventoryItem item) => Heard.Add("got " + item.ItemID);
        public void OnItemRemoved(InventoryItem item) => Heard.Add("lost " + item.ItemID);
        public void OnInventoryReset() => Heard.Add("reset");
    }

    /// <summary>
    /// Shown reads a node's current shown status (the false argument), while the ever-shown status
    /// is read with true, as in the save test. Controller is read from the TestConversation's
    /// private m_controller, so it is the controller of the conversation that component started.
    /// </summary>
    class Dialog
    {
        public Conversation Conversation;
        public ConversationDatabase Database;
        public TestConversation Test;
        public DialogUI UI;
        public ResponseMenu Menu => UI.Menu;
        public string Subtitle => UI.Subtitle;
        public Listener Listener = new Listener();
        public ConversationController Controller => Scene.Get<ConversationController>(Test, "m_controller");
        public bool Shown(int node) => Conversation.GetSimStatus(node, false);
    }

    /// <summary>
    /// m_isPlayer decides whether the actor counts as the player for PlayerInConversation.
    /// </summary>
    static DialogActor Actor(bool player) => ScriptableObject.Load<DialogActor>(a => Scene.Set(a, "m_isPlayer", player));

    /// <summary>Gives the node a condition tree rooted at the first condition.</summary>
    static void Gate(ConversationNode node, params Condition[] conditions)
    {
        // At least one condition is needed, because conditions[0] becomes the root. Gates refer to
        // their children by ID, so the IDs given must match the Children lists.
        node.Conditions.Conditions.AddRange(conditions);
        Scene.Set(node.Conditions, "m_initNode", conditions[0].ID);
    }

    /// <summary>
    /// The scene: dialog UI, a dialog system whose database holds one conversation (id 1, node 0
    /// first, the player taking part) and a TestConversation for it.
    /// </summary>
    static Dialog Build(Action<Conversation> nodes, DialogActor participant = null, Action<GameObject> more = null)
    {
        var d = new Dialog();
        d.Conversation = ScriptableObject.Load<Conversation>(c =>
        {
            // OnCreated(1) gives the id that GetConversationByID(1) and the name "Conversation 1"
            // find. The participant defaults to a new player actor.
            c.OnCreated(1);
            Scene.Set(c, "m_initNode", 0);
            Scene.Set(c, "m_participants", new List<DialogActor> { participant ?? Actor(true) });
            nodes(c);
        });
        d.Conversation.AddListener(d.Listener);
        d.Database = ScriptableObject.Load<ConversationDatabase>(db => db.Conversations.Add(d.Conversation));
        // The root stays inactive until the UI, the system, the test component and any extra setup
        // from more are in place; it is then activated and one frame runs.
        var root = new GameObject("Scene");
        root.SetActive(false);
        d.UI = new DialogUI(root);
        d.Menu.AddListener(d.Listener);
        root.AddComponent<ObvoLin.DialogSystem.DialogSystem>().Database = d.Database;
        d.Test = root.AddComponent<TestConversation>();
        d.Test.Conversation = d.Conversation;
        more?.Invoke(root);
        root.SetActive(true);
        Engine.Frame();
        return d;
    }

    /// <summary>
    /// The scene with Rex, a voiced actor on event:/Voice, taking part and speaking node 0 with
    /// this line through his DialogSpeaker.
    /// </summary>
    static Dialog BuildVoiced(Func<Conversation, List<ConversationNode>> nodes, DialogReference line)
    {
        // Rex is both the participant and node 0's actor. His DialogSpeaker and the audio lookup
        // holding his SpeakerType are added through more, before the scene is activated.
        var voice = ScriptableObject.Load<SpeakerType>(s => Scene.Set(s, "m_3dEventName", "event:/Voice"));
        var rex = ScriptableObject.Load<DialogActor>(a => Scene.Set(a, "_speakerType", voice));
        return Build(c =>
        {
            c.Nodes = nodes(c);
            Scene.Set(c.Nodes[0], "m_actor", rex);
            c.Nodes[0].DialogReference = line;
        }, rex, root =>
        {
            Scene.Audio(root, voice);
            Scene.Set(Scene.Child(root, "Rex").AddComponent<DialogSpeaker>(), "m_actor", rex);
        });
    }

    static string Capture(System.Action act)
    {
        // Console output is redirected only for act and restored in finally even when act throws,
        // so later output never goes into this buffer. Line endings are folded to \n so that the
        // expected text does not depend on the platform's newline.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            act();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString().Replace("\r\n", "\n");
    }

    // Play a conversation ----------------------------------------------------------------------

    [Fact]
    public void AConversationShowsEachLineInTurnThenFinishes()
    {
        // Node 0 lasts 1 s and leads to node 1, which lasts 1 s and leads nowhere. At 1.1 s the
        // second line shows, and at 2.1 s the conversation has finished and cleared the subtitle.
        var d = Build(c => c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Hello.", 1f, 1), Scene.Node(c, 1, "Bye.", 1f) });
        d.Test.StartConversation();
        Assert.Equal("Hello.", d.Subtitle);
        Scene.Run(1.1f);
        Assert.Equal("Bye.", d.Subtitle);
        Scene.Run(1f);
        Assert.Null(d.Subtitle);
        Assert.False(DialogSystemInternal.IsConversationActive(d.Conversation));
        Assert.Equal(new[] { "Started", "node 0", "node 1", "Finished" }, d.Listener.Heard);
    }

    [Fact]
    public void AVoicedLineKeepsItsSubtitleUntilTheVoiceHasPlayed()
    {
        // The voice clip is 2 s long, while DialogLength says 1 s and node 0 itself lasts 0 s. The
        // subtitle, looked up by SubtitleKey, still holds at 1.5 s and gives way to node 1 only
        // after 2 s, once the voice has played.
        var line = Scene.Line("rex_hello", 2f);
        line.DialogLength = 1f;
        line.SubtitleKey = "intro_line_1";
        var d = BuildVoiced(c => new List<ConversationNode> { Scene.Node(c, 0, "", 0f, 1), Scene.Node(c, 1, "Bye.", 1f) }, line);
        d.Test.StartConversation();
        Scene.Run(1.5f);
        Assert.Equal("Something is circling above the trees.", d.Subtitle);
        Scene.Run(0.6f);
        Assert.Equal("Bye.", d.Subtitle);
    }

    /// <summary>Node 0 shows "Caw!" for 0.5 s, then its Show Subtitle step a localized line for 1 s.</summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AShowSubtitleStepShowsItsLineForItsTimeThenTheNodeMovesOn(bool stop)
    {
        // The step starts at 0.5 s, when "Caw!" would end, and shows its text for 1 s, so node 0
        // lasts until 1.5 s: node 1 is not shown at 1.4 s but is at 1.6 s. Stopping mid-step
        // clears the step's subtitle at once.
        var step = new General_ShowSubtitle { DisplayTime = 1f, Text = ScriptableObject.Load<TextReference>(t => t.Key = "bird_warning") };
        Scene.Set(step, "m_startTime", 0.5f);
        var d = Build(c =>
        {
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Caw!", 0.5f, 1), Scene.Node(c, 1, "Bye.", 1f) };
            c.Nodes[0].Sequences.Add(step);
        });
        d.Test.StartConversation();
        Scene.Run(0.6f);
        Assert.Equal("Look out, the bird is diving!", d.Subtitle);
        if (stop)
        {
            d.Test.StopConversation();
            Assert.Null(d.Subtitle);
            return;
        }
        Scene.Run(0.8f);
        Assert.False(d.Shown(1));
        Scene.Run(0.2f);
        Assert.Equal("Bye.", d.Subtitle);
    }

    [Fact]
    public void AConversationStartsOnceAndNotWithoutAnEnterableFirstNode()
    {
        var d = Build(c => c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Hello.", 1f) });
        d.Test.StartConversation();
        // While the conversation runs, a second start through the system or through its controller
        // is refused.
        Assert.False(DialogSystemInternal.StartConversation(d.Conversation, out _));
        Assert.Equal(ConversationStartResult.Failed_Allready_Started, d.Controller.Start(0f, -1));

        // Gating node 0 with a condition that does not pass leaves a fresh controller nothing to
        // enter, so the start fails; a controller built with 4 reports Failed_No_Initial_Node
        // instead.
        Gate(d.Conversation.Nodes[0], new DummyCondition { ID = 0 });
        d.Conversation.Initialize();
        Assert.Equal(ConversationStartResult.Failed, new ConversationController(d.Conversation).Start(0f, -1));
        Assert.Equal(ConversationStartResult.Failed_No_Initial_Node, new ConversationController(d.Conversation, 4).Start(0f, -1));
    }

    // Gate nodes by condition trees ------------------------------------------------------------

    /// <summary>
    /// Node 0 leads to node 1 (priority 20) when And(door open, Or(false, node 0 ever shown))
    /// holds, else to node 2.
    /// </summary>
    [Theory]
    [InlineData(true, 1)]
    [InlineData(false, 2)]
    public void ConditionTreesGateWhichNodeComesNext(bool doorOpen, int expected)
    {
        var door = ScriptableObject.Load<BoolVariable>(v => v.InitBoolValue = doorOpen);
        // ResetVariable applies InitBoolValue, so the door starts in the state the case asks for.
        door.ResetVariable();
        var d = Build(c =>
        {
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Knock.", 0.5f, 1, 2), Scene.Node(c, 1, "Come in.", 0.5f), Scene.Node(c, 2, "Nobody home.", 0.5f) };
            // Priority 20 makes node 0 try node 1 before node 2. The Or's second branch holds
            // because node 0 is being shown, so the door alone decides, and 3 - expected is the
            // node that must stay unshown.
            c.Nodes[0].GetConnection(1).Priority = 20;
            Gate(c.Nodes[1], new Logic_AndGate { ID = 0, Children = { 1, 2 } }, new CheckBoolVariable { ID = 1, Variable = door, IsTrue = true },
                new Logic_OrGate { ID = 2, Children = { 3, 4 } }, new DummyCondition { ID = 3 }, new SimStatus { ID = 4, NodeID = 0, Condition = SimStatus.Status.Ever_Displayed });
        });
        d.Test.StartConversation();
        Scene.Run(0.6f);
        Assert.True(d.Shown(expected));
        Assert.False(d.Shown(3 - expected));
    }

    [Fact]
    public void EmptyGatesAndConversationChecksFollowTheirRules()
    {
        var c = ScriptableObject.Load<Conversation>(x => x.Nodes = new List<ConversationNode> { Scene.Node(x, 0, "", 1f) });
        // Adds the gated node as node 1 and rebuilds the conversation with Initialize so the gate
        // is read. It then asks canEnter and removes the node again, so each check runs against
        // node 0 plus the one gate.
        bool Passes(Condition condition)
        {
            var node = Scene.Node(c, 1, "", 1f);
            Gate(node, condition);
            c.Nodes.Add(node);
            c.Initialize();
            bool passes = node.canEnter();
            c.Nodes.Remove(node);
            return passes;
        }

        // An And with no children passes and an Or with none fails. PlayerInConversation fails
        // until a player actor joins, unless IsInConversation is false.
        Assert.True(Passes(new Logic_AndGate { ID = 0 }));
        Assert.False(Passes(new Logic_OrGate { ID = 0 }));
        Assert.False(Passes(new PlayerInConversation { ID = 0 }));
        Assert.True(Passes(new PlayerInConversation { ID = 0, IsInConversation = false }));
        c.AddParticipant(Actor(true));
        Assert.True(Passes(new PlayerInConversation { ID = 0 }));
        // Before node 0 is marked displayed, the Not_Displayed check passes; afterwards Displayed
        // passes and Not_Ever_Displayed fails.
        Assert.True(Passes(new SimStatus { ID = 0, ThisID = true, NodeID = 0, Condition = SimStatus.Status.Not_Displayed }));
        c.Nodes[0].SetNodeDisplayed();
        Assert.True(Passes(new SimStatus { ID = 0, NodeID = 0, Condition = SimStatus.Status.Displayed }));
        Assert.False(Passes(new SimStatus { ID = 0, NodeID = 0, Condition = SimStatus.Status.Not_Ever_Displayed }));
    }

    // Skip a line ------------------------------------------------------------------------------

    [Fact]
    public void ASkipPresetShowsItsButtonAndSkippingJumpsToItsTarget()
    {
        var d = Build(c =>
        {
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "A long story.", 5f, 1), Scene.Node(c, 1, "More of it.", 5f), Scene.Node(c, 2, "In short: no.", 1f) };
            // Node 0 uses skip preset 0, whose only skip is Fast with target node 2, so a skip
            // from node 0 never passes through node 1.
            Scene.Set(c, "m_skipConfigs", new[] { new SkipConfigurations { Skips = new[] { new SkipConfiguration { SkipType = SkipType.Fast, TargetNodeID = 2 } } } });
            Scene.Set(c.Nodes[0], "m_skipPreset", 0);
        });
        // A skip before the conversation starts has nothing to act on; once started, the Fast
        // button is shown and the Slow one is hidden.
        d.Test.DoSkip(SkipType.Fast);
        d.Test.StartConversation();
        var fast = Scene.Get<GameObject>(d.Menu, "m_skipFast");
        Assert.True(d.Menu.isSkipVisible && fast.activeSelf);
        Assert.False(Scene.Get<GameObject>(d.Menu, "m_skipSlow").activeSelf);

        // Slow is not in the preset, so the button stays. Fast hides it, and one frame later node
        // 2 is current, with node 1 never shown and the skip reported to the menu's listener.
        d.Test.DoSkip(SkipType.Slow);
        Assert.True(d.Menu.isSkipVisible);
        d.Test.DoSkip(SkipType.Fast);
        Assert.False(d.Menu.isSkipVisible || fast.activeSelf);
        Engine.Frame();
        Assert.Equal("In short: no.", d.Subtitle);
        Assert.False(d.Shown(1));
        Assert.Contains("skipped Fast", d.Listener.Heard);
    }

    // Start partway, interrupt, stop, mute -----------------------------------------------------

    [Fact]
    public void StartingPartwayEntersTheNodeThatTimeFallsIn()
    {
        var d = Build(c => c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "One.", 1f, 1), Scene.Node(c, 1, "Two.", 1f, 2), Scene.Node(c, 2, "Three.", 1f) });
        // 1.5 s falls inside node 1, which runs from 1 s to 2 s, so node 0 is never shown; 0.6 s
        // later, at 2.1 s, node 2 is current.
        Assert.True(DialogSystemInternal.StartConversation(d.Conversation, out var controller, 1.5f));
        Assert.Equal("Two.", d.Subtitle);
        Assert.False(d.Shown(0));
        Scene.Run(0.6f);
        Assert.Equal("Three.", d.Subtitle);

        DialogSystemInternal.StopAllConversations(true);
        d.Listener.Heard.Clear();
        // 5 s is past the conversation's whole 3 s, so the start reports Success_And_Finished
        // without raising any event.
        Assert.Equal(ConversationStartResult.Success_And_Finished, new ConversationController(d.Conversation).Start(5f, -1));
        Assert.Empty(d.Listener.Heard);
    }

    [Fact]
    public void AnInterruptionHoldsTheMainLineUntilItEnds()
    {
        var d = Build(c =>
        {
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Listen.", 1f, 1), Scene.Node(c, 1, "So...", 1f, 2), Scene.Node(c, 2, "Anyway.", 1f), Scene.Node(c, 3, "Hey!", 2f) };
            Scene.Set(c.Nodes[1], "m_canInterrupt", true);
        });
        d.Test.StartConversation();
        // Node 0 cannot be interrupted, so this first call shows nothing.
        d.Controller.Interrupt(3);
        Assert.False(d.Shown(3));

        Scene.Run(1.1f);
        // At 1.1 s node 1 can be interrupted. The 2 s interruption runs from 1.1 s to 3.1 s, and
        // node 2, due at 2 s, waits for it: it is unshown at 2.6 s and shown at 3.2 s.
        d.Controller.Interrupt(3);
        Assert.True(d.Shown(3));
        Scene.Run(1.5f);
        Assert.False(d.Shown(2));
        Scene.Run(0.6f);
        Assert.True(d.Shown(2));
    }

    [Fact]
    public void StoppingHidesTheLineAndTellsListenersButNotActors()
    {
        var d = Build(c => c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Hello.", 5f) });
        d.Test.StartConversation();
        // Even with false passed, the conversation stops, hides its line and reports Stopped.
        DialogSystemInternal.StopAllConversations(false);
        Assert.Null(d.Subtitle);
        Assert.Equal("Stopped", d.Listener.Heard.Last());
        Assert.False(DialogSystemInternal.IsConversationActive(d.Conversation));
    }

    [Fact]
    public void TheTestComponentStopsTheConversationItStarted()
    {
        var d = BuildVoiced(c => new List<ConversationNode> { Scene.Node(c, 0, "Hello.", 5f) }, Scene.Line("rex_hello", 5f));
        // Stopping before any start does nothing. Once started, stopping removes the voice
        // instance and the subtitle at once, while the conversation leaves the active list only
        // after the next frame.
        d.Test.StopConversation();
        d.Test.StartConversation();
        Scene.Run(1f);
        Assert.Single(RuntimeManager.GetInstances("event:/Voice"));
        d.Test.StopConversation();
        Assert.Null(d.Subtitle);
        Assert.Empty(RuntimeManager.GetInstances("event:/Voice"));
        Engine.Frame();
        Assert.False(DialogSystemInternal.IsConversationActive(d.Conversation));
        Assert.Equal("Stopped", d.Listener.Heard.Last());
    }

    [Fact]
    public void AnActorTakesPartInOneConversationAtATime()
    {
        var npc = Actor(false);
        var d = Build(c => c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Hello.", 5f) }, npc);
        d.Test.StartConversation();
        var other = ScriptableObject.Load<Conversation>(c =>
        {
            c.OnCreated(2);
            Scene.Set(c, "m_initNode", 0);
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Psst.", 5f) };
        });
        // The other conversation starts even though npc is busy, and npc is not among its
        // participants.
        Assert.True(DialogSystemInternal.StartConversation(other, out var controller));
        Assert.True(DialogSystemInternal.IsActorInConversation(npc) && !other.currentParticipants.Contains(npc));

        // Joining moves npc, and the first conversation is stopped, so its listener hears Stopped.
        controller.JoinConversation(npc);
        Assert.False(DialogSystemInternal.IsConversationActive(d.Conversation));
        Assert.True(npc.isInConversation() && other.currentParticipants.Contains(npc));
        Assert.Equal("Stopped", d.Listener.Heard.Last());
    }

    [Fact]
    public void MutingAConversationHidesItsLineUntilItIsShownAgain()
    {
        var npc = Actor(false);
        var d = Build(c =>
        {
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Hello.", 1f, 1), Scene.Node(c, 1, "Bye.", 1f) };
            c.Nodes.ForEach(n => Scene.Set(n, "m_actor", npc));
        }, npc);
        d.Test.StartConversation();
        // Turning subtitles off hides the line, and node 1, entered at 1.1 s, stays hidden too.
        // Turning them back on shows the current line rather than the one that was hidden.
        d.Controller.SetShouldDisplaySubtitles(false);
        Assert.Null(d.Subtitle);
        Scene.Run(1.1f);
        Assert.Null(d.Subtitle);
        d.Controller.SetShouldDisplaySubtitles(true);
        Assert.Equal("Bye.", d.Subtitle);
    }

    // Remember what was shown ------------------------------------------------------------------

    [Fact]
    public void ShownNodesAreRememberedUntilResetAndSaved()
    {
        var d = Build(c =>
        {
            // Node 33 is never reached, so it is saved as False.
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "One.", 0.5f, 1), Scene.Node(c, 1, "Two.", 0.5f), Scene.Node(c, 33, "Never.", 1f) };
            // A current node id of 1 makes Save write this conversation; with -1, Save writes
            // nothing.
            c.CurrentNodeID = 1;
        });
        Assert.Same(d.Conversation, d.Database.GetConversationByID(1));
        Assert.Null(d.Database.GetConversationByID(2));
        Assert.True(d.Database.HasConversation("Conversation 1"));
        d.Test.StartConversation();
        Scene.Run(1.1f);

        // ResetSimStatus(false) clears the current shown status but keeps the ever-shown one.
        // ResetSimStatus(true) clears the ever-shown status as well.
        DialogSystemInternal.ResetSimStatus(false);
        Assert.False(d.Shown(1));
        Assert.True(d.Conversation.GetSimStatus(1, true));
        string saved = Capture(d.Database.Save);
        Assert.Contains("{\"SimStatus\":[3,0]}", saved);
        Assert.Contains("33 : False", saved);

        DialogSystemInternal.ResetSimStatus(true);
        Assert.False(d.Conversation.GetSimStatus(1, true));
        d.Conversation.CurrentNodeID = -1;
        Assert.Equal("", Capture(d.Conversation.Save));
    }

    // Variables --------------------------------------------------------------------------------

    [Fact]
    public void ANodeSetsABoolThatGatesALaterNodeUntilVariablesAreReset()
    {
        // key is reset on a cycle reset; kept starts true from InitBoolValue.
        var key = ScriptableObject.Load<BoolVariable>(v => v.ResetOnCycleReset = true);
        var kept = ScriptableObject.Load<BoolVariable>(v => v.InitBoolValue = true);
        var d = Build(c =>
        {
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "Take this.", 0.5f, 1, 2), Scene.Node(c, 1, "It opens.", 0.5f), Scene.Node(c, 2, "Locked.", 0.5f) };
            // Node 0 sets key while it plays, so the gate on node 1 passes when node 0 ends at 0.5
            // s, and priority 20 makes node 1 the first one tried.
            c.Nodes[0].Sequences.Add(new SetBoolVariable { Variable = key, IsTrue = true });
            c.Nodes[0].GetConnection(1).Priority = 20;
            Gate(c.Nodes[1], new CheckBoolVariable { ID = 0, Variable = key, IsTrue = true });
        });
        d.Test.StartConversation();
        Scene.Run(0.6f);
        Assert.True(d.Shown(1));

        // ResetVariables(false) leaves both variables false; ResetVariables(true) brings kept back
        // to true.
        VariableLookup.ResetVariables(false);
        Assert.False(key.boolValue || kept.boolValue);
        VariableLookup.ResetVariables(true);
        Assert.True(kept.boolValue);
    }

    // A copy of a node keeps its steps' chain: the bool is set once the delay it follows is over.
    [Fact]
    public void ACopiedNodeSetsItsBoolAfterTheStepItIsChainedTo()
    {
        var key = ScriptableObject.Load<BoolVariable>(v => v.ResetOnCycleReset = true);
        var d = Build(c =>
        {
            // The source node has a 1 s delay with ID 0 and a bool step chained after ID 0.
            // CopyValues puts both into node 0, so key is still false at 0.5 s and true by 1.1 s,
            // once the delay is over.
            var source = Scene.Node(c, 5, "Wait.", 2f);
            source.Sequences.Add(new General_DelaySequence { Delay = 1f });
            source.Sequences.Add(new SetBoolVariable { Variable = key, IsTrue = true, ChainAfter = 0 });
            source.Sequences[0].SetID(0);
            source.Sequences[1].SetID(1);
            c.Nodes = new List<ConversationNode> { Scene.Node(c, 0, "", 0f) };
            c.Nodes[0].CopyValues(source);
        });
        d.Test.StartConversation();
        Scene.Run(0.5f);
        Assert.False(key.boolValue);
        Scene.Run(0.6f);
        Assert.True(key.boolValue);
    }

    // Inventory --------------------------------------------------------------------------------

    [Fact]
    public void InventoryGivesKnownItemsToItsListenersAndResets()
    {
        var key = ScriptableObject.Load<InventoryItem>(i => Scene.Set(i, "m_itemID", 3));
        var inventory = ScriptableObject.Load<Inventory>(i => Scene.Set(i, "m_availableItems", new[] { key }));
        inventory.Init();
        var listener = new Listener();
        inventory.AddListener(listener);
        // The second AddListener of the same listener is ignored, so each give is heard once.
        inventory.AddListener(listener);

        // Item 3 is given twice, once by ID and once by item, and both copies are kept. ID 9 is
        // not among the available items, so it is dropped and nothing is heard.
        inventory.GiveItem(3);
        inventory.GiveItem(9);
        inventory.GiveItem(key);
        Assert.Equal(new[] { 3, 3 }, inventory.currentInventory);
        Assert.Equal(new[] { "got 3", "got 3" }, listener.Heard);

        inventory.ResetInventory();
        Assert.Empty(inventory.currentInventory);
        Assert.Equal("reset", listener.Heard.Last());
    }

    // Logging ----------------------------------------------------------------------------------

    [Fact]
    public void LogFormatsWarningsAndErrorsAndDropsEditorOnlyCalls()
    {
        // Warning and Error prefix their level and format with string.Format rules, so {{ and }}
        // print single braces. WarningEditorOnly and Line print nothing here, and an index past
        // the arguments throws FormatException.
        string output = Capture(() =>
        {
            Log.Warning("{0} of {1}", 1, 2);
            Log.Error("{{{0}}}", "braces");
            Log.WarningEditorOnly("hidden {0}", 1);
            Log.Line(Vector3.zero, Vector3.one, Color.white);
        });
        Assert.Equal("Warning: 1 of 2\nError: {braces}\n", output);
        Assert.Throws<FormatException>(() => Log.Warning("{1}", 0));
    }
}
