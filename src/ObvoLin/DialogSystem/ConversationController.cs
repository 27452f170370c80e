/*
 * Runs one conversation at runtime as a set of branches, each walking a path of conversation
 * nodes. Start chooses the entry node, can fast-forward along connections to a start time, and
 * opens the main branch; Interrupt holds the main branch and adds another. Each Update ticks every
 * branch: an ActiveNode tracks a node's local time, subtitle, dialog audio and sequences, while
 * its NodeBranch handles choices, skips and moving to the next node. Finished branches are removed
 * after the tick. When none remain, the conversation is marked finished, and the finish message is
 * left to FinishConversation.
 */
using System.Collections.Generic;
using UnityEngine;
using ObvoLin.Audio;

namespace ObvoLin.DialogSystem
{
    /// <summary>
    /// Update does nothing until Start has run. A controller serves a single run, because Start
    /// refuses a second call.
    /// </summary>
    public class ConversationController
    {

        /// <summary>
        /// Event type recorded by SetFinished and sent by FinishConversation. A silent finish
        /// leaves it unchanged, and in that case it is never sent.
        /// </summary>
        private Conversation.ConversationEventType m_finishType;

        public Conversation conversation { get; private set; }
        public bool HasStarted { get; private set; }
        public bool IsFinished { get; private set; }
        /// <summary>
        /// Set when a start fails or fast-forwards past the end, so FinishConversation sends
        /// nothing.
        /// </summary>
        public bool FinishSilently { get; private set; }
        /// <summary>
        /// Returns the very list last given to SetChoicesToDisplay, not a copy.
        /// </summary>
        public List<DialogChoice> currentlyDisplayedChoices { get { return m_currentlyDisplayedChoices; } }
        /// <summary>
        /// This flag is controller-wide. CheckChoices tests it before opening a menu, so at most
        /// one choice menu is open across all branches.
        /// </summary>
        public bool displayingChoices { get; private set; }
        public bool displayingSkips { get; private set; }

        /// <summary>
        /// Copied into every Subtitle that this conversation's nodes display.
        /// </summary>
        public int SubtitlePriority;
        public bool shouldDisplaySubtitles { get { return m_shouldDisplaySubtitles; } }

        /// <summary>
        /// Entry node used when Start gets a negative entry. A negative constructor argument means
        /// the conversation's own initNode.
        /// </summary>
        private int m_initNode;
        /// <summary>
        /// Scratch list reused each Update, so finished branches are removed after the loop over
        /// m_branches rather than during it.
        /// </summary>
        private List<NodeBranch> m_branchesToRemove = new List<NodeBranch>();
        private List<NodeBranch> m_branches = new List<NodeBranch>();
        private List<DialogChoice> m_currentlyDisplayedChoices = new List<DialogChoice>();

        private bool m_shouldDisplaySubtitles = true;


        public ConversationController(Conversation c, int initNode = -1)
        {
            conversation = c;
            m_initNode = initNode;
            if (m_initNode < 0)
            {
                m_initNode = conversation.initNode;
            }
            HasStarted = false;
        }

        public void SetShouldDisplaySubtitles(bool s)
        {
            // The early return means branches are only told about real changes.
            if(s == m_shouldDisplaySubtitles)
            {
                return;
            }
            // The new value is stored before the branches are notified. ActiveNode's PlayDialog
            // and DisplaySubtitle read shouldDisplaySubtitles during the notification and would
            // otherwise see the old value.
            m_shouldDisplaySubtitles = s;

            for(int i = 0; i < m_branches.Count; i++)
            {
                m_branches[i].OnDialogIsAudible(m_shouldDisplaySubtitles);
            }
        }

        /// <summary>
        /// Branches that finish during the loop are collected and removed afterwards, so m_branches
        /// is not changed while it is being iterated. Removing a branch tells the remaining
        /// branches its name.
        /// </summary>
        public void Update(float delta)
        {
            if (IsFinished)
            {
                return;
            }
            if (!HasStarted)
            {
                return;
            }


            for (int i = 0; i < m_branches.Count; i++)
            {
                m_branches[i].Update(delta);
                if (m_branches[i].branchFinished)
                {
                    m_branchesToRemove.Add(m_branches[i]);
                }
            }

            for (int i = 0; i < m_branchesToRemove.Count; i++)
            {
                FinishBranch(m_branchesToRemove[i]);
            }

            m_branchesToRemove.Clear();

            // Reached on the frame the last branch finished.
            if (m_branches.Count <= 0)
            {
                SetFinished(Conversation.ConversationEventType.Finished);
            }

        }

        /// <summary>
        /// Uses the conversation's own participant list.
        /// </summary>
        public ConversationStartResult Start(float startTime, int startEntry)
        {
            return Start(startTime, startEntry, conversation.participants);
        }

        /// <summary>
        /// HasStarted is set before any check, so a failed start cannot be retried. The given
        /// participants replace the conversation's list and are taken out of any other active
        /// conversation. With startTime at or below zero, the entry node must be enterable or the
        /// start fails silently. A positive startTime fast-forwards along GetNext, summing node
        /// durations until it reaches the node that covers that time.
        /// </summary>
        public ConversationStartResult Start(float startTime, int startEntry, List<DialogActor> participants)
        {
            if (HasStarted)
            {
                return ConversationStartResult.Failed_Allready_Started;
            }
            HasStarted = true;

            conversation.ClearParticipants();
            conversation.AddParticipants(participants);
            for (int i = 0; i < participants.Count; i++)
            {
                // Passes this controller as the one to ignore, so the scan cannot stop this
                // conversation.
                DialogSystemInternal.StopConversationsWithActor(this, participants[i]);
            }

            // A negative startEntry falls back to m_initNode.
            int startNode = startEntry >= 0 ? startEntry : m_initNode;
            ConversationNode node = conversation.GetNode(startNode);
            if (node == null)
            {
                Debug.LogWarning("Attempted to start conversation with no initial node.");
                SetFinishedSilently();
                return ConversationStartResult.Failed_No_Initial_Node;
            }

            if (startTime <= 0.0f)
            {
                if (node.canEnter())
                {
                    SendMessageToParticipants(Conversation.ConversationEventType.Started);
                    AddBranch(node, "init", 0.0f);
                    return ConversationStartResult.Success;
                }
            }
            else
            {
                if (!node.canEnter())
                {
                    SetFinishedSilently();
                    return ConversationStartResult.Failed;
                }
                // Example: node durations 2 and 3 with startTime 4. The first node ends at 2,
                // which is not past 4, so currentTime becomes 2. The second node spans 2 to 5, so
                // the branch opens there with a local start of 4 − 2 = 2.
                float currentTime = 0.0f;
                while (true)
                {
                    float duration = node.CalculateNodeTotalTime();
                    // Because the test is strictly greater, a start time exactly at a node's end
                    // moves on to the next node.
                    if (currentTime + duration > startTime)
                    {
                        SendMessageToParticipants(Conversation.ConversationEventType.Started);
                        AddBranch(node, "init", startTime - currentTime);
                        return ConversationStartResult.Success;
                    }
                    currentTime += duration;
                    ConversationNode nextNode = GetNext(node);
                    // startTime lies beyond the reachable path. This counts as success but ends
                    // silently, and no Started message is sent.
                    if (nextNode == null)
                    {
                        SetFinishedSilently();
                        return ConversationStartResult.Success_And_Finished;
                    }
                    node = nextNode;
                }
            }

            // Reached only when startTime is at or below zero and the entry node cannot be
            // entered.
            SetFinishedSilently();
            return ConversationStartResult.Failed;
        }

        /// <summary>
        /// Stops every branch's current node, closes the skip and choice UI, and records Stopped.
        /// The branches stay in m_branches, but Update no longer runs them because IsFinished is
        /// now set.
        /// </summary>
        public void Stop()
        {
            for (int i = 0; i < m_branches.Count; i++)
            {
                m_branches[i].Stop();
            }
            HideSkips(false, SkipType.Fast);
            if (displayingChoices)
            {
                HideChoices();
            }
            SetFinished(Conversation.ConversationEventType.Stopped);
        }

        /// <summary>
        /// Returns the first branch flagged as main, or null when none is left, for example after
        /// the main branch finished while an interruption branch still runs.
        /// </summary>
        private NodeBranch GetMainBranch()
        {
            for (int i = 0; i < m_branches.Count; i++)
            {
                if (m_branches[i].isMainBranch)
                {
                    return m_branches[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Every other active conversation containing the actor is stopped and removed entirely
        /// before the actor is added here.
        /// </summary>
        public void JoinConversation(DialogActor a)
        {
            DialogSystemInternal.StopConversationsWithActor(this, a);
            conversation.AddParticipant(a);
        }

        /// <summary>
        /// Ignored before Start, when the main branch's current node disallows interruption, or
        /// when the target node is missing or cannot be entered. Otherwise the main branch, if
        /// there is one, is told to wait for a branch named "interruption", and a new non-main
        /// branch with that name starts at nodeID. Meanwhile the main branch keeps updating its
        /// node but does not advance past it.
        /// </summary>
        public void Interrupt(int nodeID)
        {
            if (!HasStarted)
            {
                return;
            }

            var main = GetMainBranch();
            if (main != null)
            {
                if (!main.CanBeInterrupted())
                {
                    return;
                }
            }


            ConversationNode node = conversation.GetNode(nodeID);
            if (node == null)
            {
                Debug.LogWarning("Attempted to interrupt conversation with no initial node.");
                return;
            }

            if (node.canEnter())
            {
                if (main != null)
                {
                    main.InterruptBranch("interruption");
                }

                AddBranch(node, "interruption", 0.0f, false);
            }
        }

        /// <summary>
        /// Picks the enterable connection target with the highest Priority. Because of the &gt;=
        /// test, a later connection wins ties. Example: priorities 1, 3 and 3 with all targets
        /// enterable return the third target. Returns null when no target can be entered or there
        /// are no connections.
        /// </summary>
        public ConversationNode GetNext(ConversationNode from)
        {
            ConversationNode foundNode = null;
            uint priority = 0;
            for (int i = 0; i < from.Connections.Count; i++)
            {
                ConversationNode potential = from.Connections[i].GetTarget();

                if (from.Connections[i].Priority >= priority && potential.canEnter())
                {
                    foundNode = potential;
                    priority = from.Connections[i].Priority;
                }
            }

            return foundNode;
        }

        /// <summary>
        /// Each branch looks for a skip of this type on its current node, and a matching branch
        /// applies it on its next Update. The skip prompt is hidden only if at least one branch
        /// accepted.
        /// </summary>
        public void SkipCurrentNode(SkipType type)
        {
            bool skipped = false;

            for (int i = 0; i < m_branches.Count; i++)
            {
                skipped |= m_branches[i].SkipCurrentNode(type);
            }

            if (skipped)
            {
                HideSkips(true, type);
            }
        }

        public void SetChoicesToDisplay(List<DialogChoice> choices)
        {
            m_currentlyDisplayedChoices = choices;
        }

        /// <summary>
        /// nodeId is handed to the menu together with the choices, so a later OnChoiceSelected can
        /// be matched against each branch's current node.
        /// </summary>
        public void DisplayChoices(int nodeId)
        {
            DialogSystemInternal.DisplayResponses(m_currentlyDisplayedChoices, this, nodeId);
            displayingChoices = true;
        }

        public void HideChoices()
        {
            DialogSystemInternal.CloseResponses();
            displayingChoices = false;
        }

        /// <summary>
        /// Forwarded to all branches; only the one on the node that showed the choices takes it,
        /// while displayingChoices is set, so the flag is cleared after the loop.
        /// </summary>
        public void OnChoiceSelected(DialogChoice selection, int nodeID)
        {
            for (int i = 0; i < m_branches.Count; i++)
            {
                m_branches[i].OnChoiceSelected(selection, nodeID);
            }
            displayingChoices = false;
        }

        /// <summary>
        /// The branch's first node is entered immediately, localStartTime seconds into it.
        /// </summary>
        private void AddBranch(ConversationNode node, string name, float localStartTime = 0.0f, bool main = true)
        {
            var branch = new NodeBranch(this, node, name, main);
            m_branches.Add(branch);
            branch.StartBranch(localStartTime);
        }

        /// <summary>
        /// Starts the node's local clock at localStartTime. Only when the player takes part, it
        /// offers the skips from the node's skip preset whose target nodes exist and can currently
        /// be entered. The prompt appears only when at least one skip qualifies. The node-entered
        /// event is sent in every case.
        /// </summary>
        public void EnterNode(ActiveNode n, string branch, float localStartTime = 0.0f)
        {
            n.EnterNode(localStartTime);
            if (conversation.playerInConversation)
            {
                List<DialogSkipData> skips = new List<DialogSkipData>();
                if (conversation.IsSkipPresetValid(n.node.skipPreset))
                {
                    SkipConfigurations preset = conversation.GetSkipPreset(n.node.skipPreset);
                    for (int i = 0; i < preset.Skips.Length; i++)
                    {
                        var node = n.node.GetNode(preset.Skips[i].TargetNodeID);
                        if (node != null)
                        {
                            if (node.canEnter())
                            {
                                DialogSkipData d = new DialogSkipData()
                                {
                                    Type = preset.Skips[i].SkipType
                                };
                                skips.Add(d);
                            }
                        }
                    }
                }

                if(skips.Count > 0)
                {
                    DisplaySkips(skips);
                }
            }

            conversation.SendNodeEnteredEvent(n.node.NodeID);
        }

        private void DisplaySkips(List<DialogSkipData> skips)
        {
            DialogSystemInternal.DisplaySkips(skips);
            displayingSkips = true;
        }

        /// <summary>
        /// The displayingSkips guard means the menu is told to hide only once per shown prompt.
        /// skipped and t tell it how the prompt closed.
        /// </summary>
        private void HideSkips(bool skipped, SkipType t)
        {
            if (!displayingSkips)
            {
                return;
            }
            DialogSystemInternal.HideSkips(skipped, t);
            displayingSkips = false;
        }

        /// <summary>
        /// The skip prompt is hidden whenever a node ends. The choice menu is closed only when
        /// closeResponses is true, which the skip path in NodeBranch.Update passes.
        /// </summary>
        public void FinishNode(ActiveNode node, string branch, bool closeResponses = false)
        {
            node.FinishNode();
            HideSkips(false, SkipType.Fast);
            if (closeResponses)
            {
                HideChoices();
            }
        }

        /// <summary>
        /// The branch is removed first, so it is not notified of itself. Each remaining branch then
        /// gets the finished name, which clears an interruption wait on a matching name.
        /// </summary>
        public void FinishBranch(NodeBranch b)
        {
            m_branches.Remove(b);
            for (int i = 0; i < m_branches.Count; i++)
            {
                m_branches[i].BranchFinished(b.branchName);
            }
        }

        /// <summary>
        /// DialogSystemInternal calls this after it sees IsFinished. Silent finishes send nothing.
        /// </summary>
        public void FinishConversation()
        {
            if (!FinishSilently)
            {
                SendMessageToParticipants(m_finishType);
            }
        }

        /// <summary>
        /// Only Started and Finished reach participants as callbacks. Other types, such as Stopped,
        /// are sent only as a conversation event. Participant entries that test false are skipped.
        /// </summary>
        public void SendMessageToParticipants(Conversation.ConversationEventType t)
        {
            for (int i = 0; i < conversation.currentParticipants.Count; i++)
            {
                if (conversation.currentParticipants[i])
                {
                    switch (t)
                    {
                        case Conversation.ConversationEventType.Finished: conversation.currentParticipants[i].ConversationFinished(this); break;
                        case Conversation.ConversationEventType.Started: conversation.currentParticipants[i].ConversationStarted(this); break;
                    }
                }
            }

            conversation.SendConversationEvent(new Conversation.ConversationEventData()
            {
                EventType = t
            });
        }

        private void SetFinished(Conversation.ConversationEventType finishType)
        {
            IsFinished = true;
            m_finishType = finishType;
        }

        /// <summary>
        /// m_finishType is left unchanged, since a silent finish never sends it.
        /// </summary>
        private void SetFinishedSilently()
        {
            IsFinished = true;
            FinishSilently = true;
        }

        /// <summary>
        /// Runtime state for one visit to a node: local time, subtitle and dialog audio progress,
        /// sequence completion and choice waiting. A branch makes a fresh instance for every node
        /// it enters.
        /// </summary>
        public class ActiveNode
        {
            private NodeBranch m_branch;
            private ConversationNode m_node;
            public ConversationNode node { get { return m_node; } }

            /// <summary>
            /// Seconds since the node was entered, counting from the local start offset.
            /// </summary>
            private float m_nodeLocalTime;
            public float nodeLocalTime { get { return m_nodeLocalTime; } }

            /// <summary>
            /// Total sequence time read on entry. It is used only to decide whether text is shown
            /// for the whole node.
            /// </summary>
            private float m_nodeTotalTime;

            /// <summary>
            /// Set once the text has been started, or once a scrub past the text treats it as done.
            /// It keeps the start from happening twice and limits stop and hide calls to cases
            /// where something was started.
            /// </summary>
            private bool m_textDisplayStarted;
            private AudioManagerInternal.DialogAudioReference m_audioReference;
            private bool m_textFinished;
            public bool textFinished { get { return m_textFinished; } }

            private bool m_sequencesFinished;
            public bool sequencesFinished { get { return m_sequencesFinished; } }

            private bool m_shouldSkip;
            public bool markedForSkip { get { return m_shouldSkip; } }

            private SkipType m_skipType;

            private bool m_waitingForChoices;
            public bool waitingForChoices { get { return m_waitingForChoices; } }
            /// <summary>
            /// Clears the wait and records that a selection happened, so UpdateNode will not set
            /// the wait again for this node.
            /// </summary>
            public void SetChoicesSelected() { m_choicesSelected = true; m_waitingForChoices = false; }

            private bool m_choicesSelected;
            /// <summary>
            /// True when the node was entered at a positive offset. The first UpdateNode consumes
            /// it.
            /// </summary>
            private bool m_wasScrubbed;

            /// <summary>
            /// Handle returned by DialogSystemInternal.DisplaySubtitle and passed back to
            /// HideSubtitle. It is 0 when no subtitle view is registered.
            /// </summary>
            [System.NonSerialized]
            private int subtitleId;


            public ActiveNode(ConversationNode n, NodeBranch branch)
            {
                m_node = n;
                m_branch = branch;
            }

            public void MarkForSkip(SkipType t)
            {
                m_shouldSkip = true;
                m_skipType = t;
            }

            /// <summary>
            /// A node with text but no dialog audio that shows its text for the whole node gets its
            /// subtitle right away, provided its sequences have a positive total time.
            /// m_textDisplayStarted is then set, so DoSubtitlesAndDialog will not show the subtitle
            /// again but will hide it at textEndTime.
            /// </summary>
            public void EnterNode(float localStartTime)
            {
                m_textDisplayStarted = false;
                m_node.SetNodeDisplayed();
                m_nodeTotalTime = m_node.GetSequencesTotalTime();

                m_wasScrubbed = localStartTime > 0.0f;

                m_nodeLocalTime = localStartTime;
                if (!m_node.hasDialogReference && m_node.TextDisplayForDurationOfNode)
                {
                    // display subtitles only, if node doesn't register a dialog audio reference!
                    if (m_node.hasText && m_nodeTotalTime > 0.0f)
                    {
                        DisplaySubtitle(null);
                        m_textDisplayStarted = true;
                    }
                }

                for (int i = 0; i < m_node.Sequences.Count; i++)
                {
                    m_node.Sequences[i].NodeEntered(m_node);
                }
            }

            public void FinishNode()
            {
            }

            /// <summary>
            /// Returns the first skip of the requested type in the node's skip preset whose target
            /// exists and can be entered. Otherwise it returns false and a null target, including
            /// when the preset is invalid.
            /// </summary>
            public bool SkipNode(SkipType type, out ConversationNode newTarget)
            {
                if (node.conversation.IsSkipPresetValid(node.skipPreset))
                {
                    SkipConfigurations preset = node.conversation.GetSkipPreset(node.skipPreset);
                    for (int i = 0; i < preset.Skips.Length; i++)
                    {
                        if (preset.Skips[i].SkipType == type)
                        {
                            var skipNode = node.GetNode(preset.Skips[i].TargetNodeID);
                            if (skipNode != null)
                            {
                                if (skipNode.canEnter())
                                {
                                    newTarget = skipNode;
                                    return true;
                                }
                            }
                        }
                    }
                }
                newTarget = null;
                return false;
            }

            /// <summary>
            /// Has no effect unless MarkForSkip was called. Audio is stopped and the subtitle
            /// hidden only if the text had started, and then every sequence is told the node was
            /// skipped.
            /// </summary>
            public void DoSkip()
            {
                if (!m_shouldSkip)
                {
                    return;
                }
                if (m_textDisplayStarted)
                {
                    if (m_node.hasDialogReference)
                    {
                        StopDialog();
                    }
                    HideSubtitle();
                }

                for (int i = 0; i < m_node.Sequences.Count; i++)
                {
                    m_node.Sequences[i].NodeSkipped(m_node);
                }
            }

            /// <summary>
            /// Same cleanup as DoSkip but unconditional; used when the whole conversation stops.
            /// </summary>
            public void Stop()
            {
                if (m_textDisplayStarted)
                {
                    if (m_node.hasDialogReference)
                    {
                        StopDialog();
                    }
                    HideSubtitle();
                }

                for (int i = 0; i < m_node.Sequences.Count; i++)
                {
                    m_node.Sequences[i].NodeSkipped(m_node);
                }
            }

            /// <summary>
            /// Same cleanup again, used when an Immediate choice cuts the node short.
            /// </summary>
            public void DoSkipChoiceSelected()
            {
                if (m_textDisplayStarted)
                {
                    if (m_node.hasDialogReference)
                    {
                        StopDialog();
                    }
                    HideSubtitle();
                }

                for (int i = 0; i < m_node.Sequences.Count; i++)
                {
                    m_node.Sequences[i].NodeSkipped(m_node);
                }
            }

            /// <summary>
            /// Acts only between text start and text end. Becoming audible unmutes existing audio,
            /// or starts it at the current offset into the text; for example, local time 5.0 with
            /// textStartTime 1.5 starts the audio at 3.5. Becoming inaudible hides the subtitle and
            /// mutes the audio instead of stopping it.
            /// </summary>
            public void OnDialogIsAudible(bool audible)
            {
                if (!m_textDisplayStarted || m_textFinished)
                {
                    return;
                }
                if (audible)
                {
                    if (m_audioReference != null)
                    {
                        m_audioReference.Mute(false);
                        // The subtitle is shown again because it was hidden when the dialog went
                        // inaudible.
                        DisplaySubtitle(m_audioReference);
                    }
                    else
                    {
                        m_audioReference = PlayDialog((m_nodeLocalTime - m_node.textStartTime));
                        if (m_audioReference != null)
                        {
                            DisplaySubtitle(m_audioReference);
                        }
                        else
                        {
                            DisplaySubtitle(null);
                        }
                    }
                }
                else
                {
                    HideSubtitle();
                    if (m_audioReference != null)
                    {
                        m_audioReference.Mute(true);
                    }
                }
            }

            /// <summary>
            /// Advances local time, updates text and audio, then updates each sequence with the new
            /// and the previous time, so it sees the whole interval covered this frame. The node
            /// counts as finished only when all sequences and the text are done and it is not
            /// waiting for a choice. A node without sequences counts its sequences as finished.
            /// </summary>
            public bool UpdateNode(float delta)
            {
                float prevTime = m_nodeLocalTime;
                m_nodeLocalTime += delta;

                // The scrub flag applies to this first update only.
                DoSubtitlesAndDialog(m_wasScrubbed);
                m_wasScrubbed = false;

                bool allSequencesFinished = true;

                for(int i = 0; i < m_node.Sequences.Count; i++)
                {
                    m_node.Sequences[i].Update(m_nodeLocalTime, prevTime);
                    allSequencesFinished &= m_node.Sequences[i].isFinished;
                }
                m_sequencesFinished = allSequencesFinished;

                // A waitForChoice node starts waiting on its first update and keeps waiting until
                // SetChoicesSelected. CheckChoices reads this flag later in the same frame.
                if (m_node.waitForChoice && !m_choicesSelected && !m_waitingForChoices)
                {
                    m_waitingForChoices = true;
                }

                return (m_sequencesFinished && m_textFinished && !m_waitingForChoices);
            }

            /// <summary>
            /// Moves the text from not started to showing to finished, at most one step per call
            /// because each transition returns. A node with neither audio nor text is finished at
            /// once. After a scrub past textEndTime, the text is marked both started and finished
            /// without ever being shown.
            /// </summary>
            private void DoSubtitlesAndDialog(bool scrubbed)
            {
                if (!m_node.hasDialogReference && !m_node.hasText)
                {
                    m_textFinished = true;
                    return;
                }

                // Check if text should be displayed/faded out
                if (scrubbed)
                {
                    if (m_node.hasDialogReference && m_nodeLocalTime >= m_node.textEndTime)
                    {
                        m_textDisplayStarted = true;
                        m_textFinished = true;
                        return;
                    }
                    else if (m_nodeLocalTime >= m_node.textEndTime)
                    {
                        m_textDisplayStarted = true;
                        m_textFinished = true;
                        return;
                    }
                }

                if (!m_textDisplayStarted)
                {
                    if (m_node.hasDialogReference)
                    {
                        // Audio starts at textStartTime. After a scrub it starts at the offset
                        // already elapsed; for example, local time 4.0 with textStartTime 1.0
                        // gives 3.0.
                        if (m_nodeLocalTime >= m_node.textStartTime)
                        {
                            m_audioReference = PlayDialog(scrubbed ? (m_nodeLocalTime - m_node.textStartTime) : 0.0f);
                            if (m_audioReference != null)
                            {
                                DisplaySubtitle(m_audioReference);
                            }
                            else
                            {
                                DisplaySubtitle(null);
                            }

                            m_textDisplayStarted = true;
                            return;
                        }
                    }
                    else
                    {
                        if (m_nodeLocalTime >= m_node.textStartTime)
                        {
                            DisplaySubtitle(null);
                            m_textDisplayStarted = true;
                            return;
                        }
                    }
                }
                else if (!m_textFinished)
                {
                    // With audio playing, the text ends when the audio does. Without audio,
                    // whether none is referenced or PlayDialog returned null, it ends at
                    // textEndTime.
                    if (m_node.hasDialogReference && m_audioReference != null)
                    {
                        if (m_audioReference.isFinished)
                        {
                            HideSubtitle();
                            m_textFinished = true;
                            return;
                        }
                    }
                    else
                    {
                        if (m_nodeLocalTime >= m_node.textEndTime)
                        {
                            HideSubtitle();
                            m_textFinished = true;
                            return;
                        }
                    }
                }
            }

            /// <summary>
            /// When subtitles are disabled on the controller, nothing is shown and subtitleId keeps
            /// its previous value.
            /// </summary>
            private void DisplaySubtitle(AudioManagerInternal.DialogAudioReference audioRef)
            {
                if (!m_branch.controller.shouldDisplaySubtitles)
                {
                    return;
                }
                subtitleId = DialogSystemInternal.DisplaySubtitle(new Subtitle()
                {
                    Localized = m_node.hasLocalizedText,
                    Text = m_node.dialogText,
                    AudioReference = audioRef,
                    Priority = m_branch.controller.SubtitlePriority
                });

            }

            /// <summary>
            /// Returns null without playing anything when subtitles are disabled, so dialog audio
            /// follows the same switch.
            /// </summary>
            private AudioManagerInternal.DialogAudioReference PlayDialog(float startTime = 0.0f)
            {
                if (!m_branch.controller.shouldDisplaySubtitles)
                {
                    return null;
                }

                return m_node.Actor.PlayDialog(new AudioManagerInternal.DialogPlayData()
                {
                    Reference = m_node.DialogReference,
                    SpeakerType = null,
                    SpeakerTypeInt = -1,
                    is2d = m_node.is2D,
                    Volume = 1.0f,
                    StartTime = startTime
                });
            }

            private void StopDialog()
            {
                if (m_audioReference != null && m_node.Actor != null)
                {
                    m_node.Actor.StopDialog(m_audioReference);
                }
            }

            private void HideSubtitle()
            {
                DialogSystemInternal.HideSubtitle(subtitleId);
            }
        }

        /// <summary>
        /// Walks one path through the node graph, holding a single ActiveNode at a time. It
        /// replaces that node when it finishes, is skipped or a choice is taken. The branch shows
        /// its node's choices and applies queued skips, and an interruption can hold it until a
        /// named branch finishes.
        /// </summary>
        public class NodeBranch
        {
            public string branchName { get; private set; }

            public bool branchFinished { get; private set; }

            /// <summary>
            /// Target chosen when a skip was requested. It is applied and cleared on the next
            /// Update.
            /// </summary>
            private ConversationNode m_skippedTarget;
            private ActiveNode m_currentNode;
            private ConversationController m_controller;
            public ConversationController controller { get { return m_controller; } }

            public bool isMainBranch { get; private set; }

            /// <summary>
            /// Per-node flags, reset in GotoNext: choices already evaluated for this node, a choice
            /// taken, and no choice being enterable.
            /// </summary>
            private bool m_choicesDisplayed;
            private bool m_choiceSelected;
            private bool m_noChoicesEligeble;
            private DialogChoice m_selectedChoice;
            /// <summary>
            /// While set, the branch keeps updating its node but does not advance. It is cleared
            /// when the branch named branchToWaitFor finishes.
            /// </summary>
            public bool isInterrupted { get; private set; }
            public string branchToWaitFor { get; private set; }

            public NodeBranch(ConversationController controller, ConversationNode n, string name, bool mainBranch)
            {
                m_currentNode = new ActiveNode(n, this);
                m_controller = controller;
                branchName = name;
                isMainBranch = mainBranch;
            }

            public void StartBranch(float localStartTime)
            {
                m_controller.EnterNode(m_currentNode, branchName, localStartTime);
            }

            public bool SkipCurrentNode(SkipType type)
            {
                ConversationNode target;
                if (m_currentNode != null && m_currentNode.SkipNode(type, out target))
                {
                    m_currentNode.MarkForSkip(type);
                    m_skippedTarget = target;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// A branch without a current node never blocks an interruption.
            /// </summary>
            public bool CanBeInterrupted()
            {
                if (m_currentNode == null)
                {
                    return true;
                }

                return m_currentNode.node.canInterrupt;
            }

            public void InterruptBranch(string branch)
            {
                isInterrupted = true;
                branchToWaitFor = branch;
            }

            /// <summary>
            /// The wait clears only on an exact name match; other finishing branches are ignored.
            /// </summary>
            public void BranchFinished(string branch)
            {
                if (isInterrupted)
                {
                    if (branch == branchToWaitFor)
                    {
                        isInterrupted = false;
                    }
                }
            }

            /// <summary>
            /// Drops the current node, so later Updates do nothing.
            /// </summary>
            public void Stop()
            {
                if (m_currentNode != null)
                {
                    m_currentNode.Stop();
                    m_currentNode = null;
                }
            }

            public void OnDialogIsAudible(bool audible)
            {
                if(m_currentNode != null)
                {
                    m_currentNode.OnDialogIsAudible(audible);
                }
            }

            /// <summary>
            /// A queued skip takes precedence over everything else. Otherwise the node updates, and
            /// while it is unfinished only choice display, choice hiding or an Immediate choice is
            /// handled. Once the node finishes, an uninterrupted branch checks choices once more,
            /// then follows a taken choice or finishes the node and moves on through GetNext. An
            /// interrupted branch stays on the finished node.
            /// </summary>
            public void Update(float delta)
            {
                if (m_currentNode != null)
                {
                    if (m_currentNode.markedForSkip)
                    {
                        m_currentNode.DoSkip();
                        m_controller.FinishNode(m_currentNode, branchName, true);
                        if (m_skippedTarget != null)
                        {
                            GotoNext(m_skippedTarget);
                            m_skippedTarget = null;
                        }
                        else
                        {
                            m_currentNode = null;
                            branchFinished = true;
                        }
                        return;
                    }

                    bool nodeFinished = m_currentNode.UpdateNode(delta);

                    if (!nodeFinished)
                    {
                        // An Immediate choice cuts the running node short instead of waiting for
                        // it to finish.
                        if (m_choiceSelected && m_currentNode.node.choiceSelectionBehaviour == ChoiceSelectionBehaviour.Immediate)
                        {
                            DoChoiceSelected(true);
                        }
                        else
                        {
                            CheckChoices();
                        }
                        return;
                    }
                    if (!isInterrupted)
                    {//if we have been interrupted in this frame we want to wait until we can do all the new stuffs!
                        // Runs again so that choices timed to the node's end can open or be
                        // auto-selected before the branch moves on.
                        CheckChoices();

                        if (DoChoiceSelected(false))
                        {
                            return;
                        }
                        m_controller.FinishNode(m_currentNode, branchName);
                        ConversationNode next = GetNext();
                        GotoNext(next);
                        return;
                    }

                }
            }

            /// <summary>
            /// Returns false while no choice has been taken. With a choice, immediate mode first
            /// cuts the node short. The branch then follows its connections if no choice was
            /// eligible, or goes to the selected choice's target node.
            /// </summary>
            private bool DoChoiceSelected(bool immediate)
            {
                if (m_choiceSelected)
                {
                    if (immediate)
                    {
                        m_currentNode.DoSkipChoiceSelected();
                        m_controller.FinishNode(m_currentNode, branchName);
                    }
                    if (m_noChoicesEligeble)
                    {
                        m_controller.FinishNode(m_currentNode, branchName);

                        ConversationNode next = GetNext();
                        GotoNext(next);
                    }
                    else
                    {
                        m_controller.FinishNode(m_currentNode, branchName);
                        ConversationNode next = m_currentNode.node.GetNode(m_selectedChoice.TargetNodeID);
                        GotoNext(next);
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Acts only when the player is in the conversation. The first part opens choices once
            /// per node, when no menu is already open and the node's display style is met: text
            /// finished, all sequences finished, or local time at choiceDisplayStartTime (2.0 opens
            /// on the first update at or past 2 seconds). Later calls may hide an open menu using
            /// the matching remove style and removeChoiceTime.
            /// </summary>
            private void CheckChoices()
            {
                if (!m_controller.conversation.playerInConversation)
                {
                    return;
                }
                if (!m_choicesDisplayed && !m_controller.displayingChoices)
                {
                    if (m_currentNode.node.hasChoices)
                    {
                        if (!m_controller.conversation.IsChoicePresetValid(m_currentNode.node.choicePreset))
                        {
                            return;
                        }

                        bool displayChoices = false;
                        if (m_currentNode.node.choiceDisplayStyle == ChoiceDisplayStyle.After_Dialog)
                        {
                            if (m_currentNode.textFinished)
                            {
                                displayChoices = true;
                            }
                        }
                        else if (m_currentNode.node.choiceDisplayStyle == ChoiceDisplayStyle.After_All_Sequences)
                        {
                            if (m_currentNode.sequencesFinished)
                            {
                                displayChoices = true;
                            }
                        }
                        else
                        {
                            if (m_currentNode.nodeLocalTime >= m_currentNode.node.choiceDisplayStartTime)
                            {
                                displayChoices = true;
                            }
                        }

                        if (displayChoices)
                        {
                            m_choicesDisplayed = true;
                            var choices = GetChoices();

                            // With no eligible choice, the node stops waiting and the branch later
                            // continues through GetNext.
                            if (choices.Count <= 0)
                            {
                                m_noChoicesEligeble = true;
                                m_currentNode.SetChoicesSelected();
                                return;
                            }
                            m_controller.SetChoicesToDisplay(choices);

                            // A single eligible choice on a node that is waiting for one is taken
                            // without showing the menu, unless forceChoiceDisplay is set.
                            if (!m_currentNode.node.forceChoiceDisplay && m_currentNode.waitingForChoices && m_controller.currentlyDisplayedChoices.Count == 1)
                            {
                                m_choiceSelected = true;
                                m_selectedChoice = m_controller.currentlyDisplayedChoices[0];
                                m_currentNode.SetChoicesSelected();
                            }
                            else
                            {
                                m_controller.DisplayChoices(m_currentNode.node.NodeID);
                            }
                        }
                    }
                }
                else if (controller.displayingChoices)
                {
                    if (m_currentNode.node.removeChoices)
                    {
                        bool removeChoices = false;

                        if (m_currentNode.node.choiceRemoveStyle == ChoiceDisplayStyle.After_Dialog)
                        {
                            if (m_currentNode.textFinished)
                            {
                                removeChoices = true;
                            }
                        }
                        else if (m_currentNode.node.choiceRemoveStyle == ChoiceDisplayStyle.After_All_Sequences)
                        {
                            if (m_currentNode.sequencesFinished)
                            {
                                removeChoices = true;
                            }
                        }
                        else
                        {
                            if (m_currentNode.nodeLocalTime >= m_currentNode.node.removeChoiceTime)
                            {
                                removeChoices = true;
                            }
                        }

                        // Hiding clears the controller's flag, but m_choicesDisplayed stays set,
                        // so the menu is not reopened for this node.
                        if (removeChoices)
                        {
                            m_controller.HideChoices();
                        }
                    }
                }
            }

            /// <summary>
            /// Ignored unless the controller is currently showing choices for this branch's node,
            /// so stray or late selections and other branches have no effect.
            /// </summary>
            public void OnChoiceSelected(DialogChoice selection, int nodeId)
            {
                // displayingChoices is checked as well as the node id, so a selection arriving
                // after the menu closed is ignored.
                if (m_controller.displayingChoices && m_currentNode != null && m_currentNode.node.NodeID == nodeId)
                {
                    m_choiceSelected = true;
                    m_selectedChoice = selection;
                    m_currentNode.SetChoicesSelected();
                }
            }

            /// <summary>
            /// A null node ends the branch. Otherwise a fresh ActiveNode replaces the current one,
            /// the per-node choice flags are reset, and the node is entered from its start.
            /// </summary>
            private void GotoNext(ConversationNode n)
            {
                if (n != null)
                {
                    m_currentNode = new ActiveNode(n, this);
                    m_choicesDisplayed = false;
                    m_choiceSelected = false;
                    m_noChoicesEligeble = false;
                    m_controller.EnterNode(m_currentNode, branchName);
                }
                else
                {
                    m_currentNode = null;
                    branchFinished = true;
                }
            }

            /// <summary>
            /// Uses the same selection rule as ConversationController.GetNext on the current node:
            /// highest enterable Priority, with later connections winning ties. It requires a
            /// current node.
            /// </summary>
            public ConversationNode GetNext()
            {
                ConversationNode foundNode = null;
                uint priority = 0;
                for (int i = 0; i < m_currentNode.node.Connections.Count; i++)
                {
                    ConversationNode potential = m_currentNode.node.Connections[i].GetTarget();

                    if (m_currentNode.node.Connections[i].Priority >= priority && potential.canEnter())
                    {
                        foundNode = potential;
                        priority = m_currentNode.node.Connections[i].Priority;
                    }
                }

                return foundNode;
            }

            /// <summary>
            /// Keeps, in preset order, each choice whose target exists, is not the current node and
            /// can be entered. The list is empty when the preset is invalid.
            /// </summary>
            private List<DialogChoice> GetChoices()
            {
                List<DialogChoice> res = new List<DialogChoice>();

                if (controller.conversation.IsChoicePresetValid(m_currentNode.node.choicePreset))
                {
                    DialogChoiceConfiguration preset = controller.conversation.GetChoicePreset(m_currentNode.node.choicePreset);
                    for(int i = 0; i < preset.Choices.Length; i++)
                    {
                        ConversationNode node = m_currentNode.node.GetNode(preset.Choices[i].TargetNodeID);
                        if (node != null)
                        {
                            if (node != m_currentNode.node)
                            {
                                if (node.canEnter())
                                {
                                    res.Add(preset.Choices[i]);
                                }
                            }
                        }
                    }
                }

                return res;
            }
        }

        public enum ConversationMessageType
        {
            ConversationStarted,
            ConversationFinished
        }
    }
}

namespace ObvoLin.DialogSystem {
	/// <summary>
	/// Success_And_Finished means the requested start time lay beyond the reachable path, so the
	/// conversation ended silently.
	/// </summary>
	public enum ConversationStartResult {
		Success,
		Failed,
		Failed_Allready_Started,
		Failed_No_Initial_Node,
		Success_And_Finished
	}
	
	/// <summary>
	/// Carries only the skip type to the skip prompt.
	/// </summary>
	public struct DialogSkipData {
		public SkipType Type;
	}
}
