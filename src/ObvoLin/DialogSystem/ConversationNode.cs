/*
 * Serializable dialog graph node that holds its links to other nodes, entry conditions, choice
 * settings, text source and timed sequences. The owning Conversation is a private field without
 * SerializeField, so Unity does not save it; the constructor or Validate must set it before
 * GetNode, AddConnection or Connection.GetTarget can resolve ids. Validate also passes the owner
 * to each Connection and to the condition tree. Timing queries combine text or dialog-clip length
 * with sequence times, where a chained sequence starts only after the one it follows ends. Display
 * flags are runtime-only and are set by SetNodeDisplayed and cleared by ResetSimStatus.
 */
using ObvoLin.Audio;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    [System.Serializable]
    public class ConversationNode
    {
        /// <summary>
        /// Defaults to -1 until the constructor assigns an id; connections and canEnter key on this
        /// value.
        /// </summary>
        public int NodeID = -1;
        public Vector2 CanvasPosition;
        /// <summary>
        /// Unity does not serialize this field, so it is null after loading until Validate restores
        /// it.
        /// </summary>
        private Conversation m_conversation;
        public Conversation conversation
        {
            get { return m_conversation; }
        }

        /// <summary>
        /// Resolves any node in the owning conversation by id, so it fails if no owner has been set
        /// yet.
        /// </summary>
        public ConversationNode GetNode(int nodeID)
        {
            return m_conversation.GetNode(nodeID);
        }

        [SerializeField] private DialogActor m_actor;
        public DialogActor Actor
        {
            get { return m_actor; }
        }

        public string Description;
        public List<Connection> Connections = new List<Connection>();

        /// <summary>
        /// Starts with an empty tree; Validate passes the owner into it, and canEnter evaluates it.
        /// </summary>
        [SerializeField]
        private ConditionTree m_conditions = new ConditionTree();
		public ConditionTree Conditions
		{
			get { return m_conditions; }
		}

		[SerializeField]
        private int m_skipPreset = -1;
		public int skipPreset
        {
            get { return m_skipPreset; }
        }

        [SerializeField]
        private bool m_canInterrupt = false;
        public bool canInterrupt
        {
            get { return m_canInterrupt; }
        }
		
		[SerializeField]
		private ChoiceSelectionBehaviour m_choiceSelectionBehaviour;
        public ChoiceSelectionBehaviour choiceSelectionBehaviour {
            get { return m_choiceSelectionBehaviour; }
            
        }
        [SerializeField]
        private bool m_waitForChoice = false;
        public bool waitForChoice
        {
            get { return m_waitForChoice; }
        }

        [SerializeField]
        private AddChoiceSetting m_addChoice = AddChoiceSetting.Default;

		[SerializeField]
		private RemoveChoiceSetting m_removeChoice = RemoveChoiceSetting.Default;
		/// <summary>
		/// A node offers choices only when a preset index is 0 or more; the default setting stores
		/// -1, so new nodes have none.
		/// </summary>
		public bool hasChoices
		{
			get { return m_addChoice.choicePreset >= 0; }
		}
        public bool removeChoices
        {
            get { return m_removeChoice.removeChoice; }
        }
        public int choicePreset
        {
            get { return m_addChoice.choicePreset; }
        }
        public bool forceChoiceDisplay
        {
            get { return m_addChoice.forceChoiceDisplay; }
        }
        public float choiceDisplayStartTime
        {
            get { return m_addChoice.choiceDisplayStartTime; }
        }
		public float removeChoiceTime
		{
			get { return m_removeChoice.removeChoiceTime; }
		}
        public ChoiceDisplayStyle choiceDisplayStyle
        {
            get { return m_addChoice.choiceDisplayStyle; }
        }
        public ChoiceDisplayStyle choiceRemoveStyle
        {
            get { return m_removeChoice.choiceDisplayStyle; }
        }

        /// <summary>
        /// Runtime-only flags: nodeDisplayed covers the current run, while nodeEverDisplayed
        /// survives until ResetSimStatus(true).
        /// </summary>
        [NonSerialized] private bool m_nodeDisplayed = false;
        [NonSerialized] private bool m_nodeEverDisplayed = false;

        [HideInInspector]
        public int CurrentSequenceID = -1;
        /// <summary>
        /// SerializeReference lets the list keep NodeSequence subclasses, and CopyValues relies on
        /// their runtime types to clone them.
        /// </summary>
        [SerializeReference]
        public List<NodeSequence> Sequences = new List<NodeSequence>();

        [Min(0)]
        public bool TextDisplayForDurationOfNode = true;
        public float TextStartTime = 0;
        public float TextDisplayTime = 0;
        public string DialogText;
        public TextReference LocalizedText;
        public DialogReference DialogReference;
        public bool UseTextFromDialog = true;

        [SerializeField]
        private bool _is2D = false;

        public bool nodeDisplayed
        {
            get { return m_nodeDisplayed; }
            set { m_nodeDisplayed = value; }
        }

        public bool nodeEverDisplayed
        {
            get { return m_nodeEverDisplayed; }
            set { m_nodeEverDisplayed = value; }
        }

        public void SetNodeDisplayed()
        {
            m_nodeDisplayed = true;
            m_nodeEverDisplayed = true;
        }

        /// <summary>
        /// Passing false clears only the current display flag and keeps the history that
        /// nodeEverDisplayed reports.
        /// </summary>
        public void ResetSimStatus(bool all)
        {
            m_nodeDisplayed = false;
            if (all)
            {
                m_nodeEverDisplayed = false;
            }
        }

        /// <summary>
        /// Entry depends on the condition tree, which receives this node's id when it evaluates.
        /// </summary>
        public bool canEnter()
        {
            return m_conditions.Evaluate(NodeID);
        }
        
        /// <summary>
        /// A dialog reference overrides the per-node duration flag, so timing then falls back to
        /// TextStartTime.
        /// </summary>
        public bool textDisplayForDurationOfNode
        {
            get { return !hasDialogReference && TextDisplayForDurationOfNode; }
        }

        /// <summary>
        /// Example: with the duration flag set and no dialog reference the start is 0; with a
        /// dialog reference it is TextStartTime even if the flag is set.
        /// </summary>
        public float textStartTime
        {
            get
            {
                if (!textDisplayForDurationOfNode)
                {
                    return TextStartTime;
                }
                return 0;
            }
        }

        /// <summary>
        /// Adds the clip length when a dialog reference exists, otherwise TextDisplayTime; with a
        /// dialog reference, TextStartTime 1.5 and a 3-second clip end at 4.5.
        /// </summary>
        public float textEndTime
        {
            get { return textStartTime + (DialogReference ? DialogReference.DialogLength : TextDisplayTime); }
        }

        public bool hasDialogReference
        {
            get { return DialogReference != null; }
        }

        public bool is2D
        {
            get { return _is2D; }
        }
        
        /// <summary>
        /// Localized or dialog-sourced text always counts; plain DialogText counts only when it is
        /// non-empty and is shown for the whole node or for a positive time.
        /// </summary>
        public bool hasText
        {
            get
            {
                if (hasLocalizedText)
                {
                    return true;
                }
                return !string.IsNullOrEmpty(DialogText) && (TextDisplayForDurationOfNode || TextDisplayTime > 0);
            }
        }

        public bool hasLocalizedText
        {
            get
            {
                return LocalizedText || (UseTextFromDialog && DialogReference != null);
            }
        }

        /// <summary>
        /// Order of precedence: the dialog reference's subtitle key when UseTextFromDialog is set,
        /// then localized text, then raw DialogText; the first case returns a key, not resolved
        /// text.
        /// </summary>
        public string dialogText
        {
            get
            {
                if (UseTextFromDialog && DialogReference != null)
                {
                    return DialogReference.SubtitleKey;
                }

                if (!LocalizedText)
                {
                    return DialogText;
                }
                return LocalizedText.GetText();
            }
        }
        
        public ConversationNode( int id, Vector2 position, Conversation nodeOwner)
        {
            NodeID = id;
            CanvasPosition = position;
            m_conversation = nodeOwner;
        }

        /// <summary>
        /// Skips self-links and ids already linked, so each target appears at most once; each new
        /// connection starts at priority 10.
        /// </summary>
        public void AddConnection(int nodeID)
        {
            if (nodeID == NodeID)
            {
                return;
            }
            if (HasConnection(nodeID))
            {
                return;
            }
            var connection = new Connection(nodeID, m_conversation);
            Connections.Add(connection);
        }

        /// <summary>
        /// Removes only the first match; AddConnection keeps ids unique, so there is normally just
        /// one.
        /// </summary>
        public void RemoveConnection(int nodeID)
        {
            for(var i = 0; i < Connections.Count; ++i)
            {
                if (Connections[i].NodeID == nodeID)
                {
                    Connections.RemoveAt(i);
                    return;
                }
            }
        }

        public bool HasConnection(int nodeID)
        {
            for(var i = 0; i < Connections.Count; ++i)
            {
                if (Connections[i].NodeID == nodeID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Must run after deserialization or when a node moves to another conversation, because the
        /// owner reference is not saved; the condition tree is skipped if it is null.
        /// </summary>
        public void Validate(Conversation owner)
        {
            if (m_conversation != owner)
            {
                m_conversation = owner;
            }

            for(int i = 0; i < Connections.Count; ++i)
            {
                Connections[i].Validate(owner);
            }

            if (m_conditions != null)
            {
                m_conditions.Validate(owner);
            }
        }

        /// <summary>
        /// Returns -1 when this node has no link to c; c itself must not be null.
        /// </summary>
        public int GetIndexOfConnection(ConversationNode c)
        {
            if (!HasConnection(c.NodeID))
            {
                return -1;
            }
            return Connections.IndexOf(GetConnection(c.NodeID));
        }

        public Connection GetConnection(int id)
        {
            for(var i = 0; i < Connections.Count; ++i)
            {
                if (Connections[i].NodeID == id)
                {
                    return Connections[i];
                }
            }
            return null;
        }

        public float CalculateNodeTotalTime()
        {
            return GetSequencesTotalTime();
        }
        
        /// <summary>
        /// Builds the choices a sequence may chain after: first -1 for no chain, then every other
        /// sequence whose chain does not lead back to fromId. Example: with 2 after 1 and 3 after
        /// 2, fromId 3 gives [-1, 1, 2], and fromId 1 gives only [-1].
        /// </summary>
        public List<int> GetPossibleSequenceChains(int fromId, out int index)
        {
            List<int> possibleChains = new List<int>();
            possibleChains.Add(-1);

            index = 0;
            // fromId must name an existing sequence; its current ChainAfter sets index, which
            // stays 0 (the -1 entry) when no listed sequence matches.
            int currentChaining = GetSequenceByID(fromId).ChainAfter;

            for (int i = 0; i < Sequences.Count; ++i)
            {
                if(Sequences[i].sequenceID != fromId)
                {
                    int ourFirstChaining = Sequences[i].ChainAfter;
                    bool canAdd = false;
                    // Follows each candidate's ChainAfter links upward: reaching a root adds the
                    // candidate itself, and meeting fromId drops it, because chaining onto a
                    // descendant would form a loop.
                    while(!canAdd)
                    {
                        if(ourFirstChaining < 0)
                        {
                            possibleChains.Add(Sequences[i].sequenceID);
                            if(currentChaining == Sequences[i].sequenceID)
                            {
                                index = possibleChains.Count - 1;
                            }
                            canAdd = true;
                        }
                        else if(ourFirstChaining == fromId)
                        {
                            canAdd = true;
                        }
                        else
                        {
                            ourFirstChaining = GetSequenceByID(ourFirstChaining).ChainAfter;
                        }
                    }
                }
            }
            return possibleChains;
        }

        /// <summary>
        /// Linear search over Sequences; returns null when no sequence has the id.
        /// </summary>
        public NodeSequence GetSequenceByID(int id)
        {
            for(int i = 0; i < Sequences.Count; ++i)
            {
                if(Sequences[i].sequenceID == id)
                {
                    return Sequences[i];
                }
            }
            return null;
        }

        /// <summary>
        /// A chained sequence ignores its own startTime and begins after every sequence above it.
        /// Example: root A (start 2, length 3), B after A (length 4), C after B: C starts at 4 + 3
        /// + 2 = 9.
        /// </summary>
        public float GetSequenceStartTime(int id)
        {
            NodeSequence baseSequence = GetSequenceByID(id);
            if (!baseSequence.Chain)
            {
                return baseSequence.startTime;
            }
            float total = 0;
            while(baseSequence.Chain)
            {
                baseSequence = GetSequenceByID(baseSequence.ChainAfter);
                total += baseSequence.length;

                if (!baseSequence.Chain)
                {
                    total += baseSequence.startTime;
                }
            }
            return total;
        }

        /// <summary>
        /// Node length is the latest end among the text or dialog and all sequences. Example: no
        /// dialog, whole-node text of 5, and a sequence that starts at 2 with length 4 give max(5,
        /// 6) = 6.
        /// </summary>
        public float GetSequencesTotalTime()
        {
            float absoluteTotal = 0;

            if (DialogReference != null)
            {
                // A negative TextStartTime is clamped to 0, so the clip never ends before its full
                // length.
                absoluteTotal = Mathf.Max(TextStartTime, 0) + DialogReference.DialogLength;
            }
            else
            {
                absoluteTotal = TextDisplayForDurationOfNode ? TextDisplayTime : Mathf.Max(TextStartTime + TextDisplayTime, 0);
            }

            for (int i = 0; i < Sequences.Count; ++i)
            {
                float seqTotal = GetSequenceStartTime(Sequences[i].sequenceID) + Sequences[i].length;
                
                absoluteTotal = Mathf.Max(absoluteTotal, seqTotal);
            }
            return absoluteTotal;
        }

        /// <summary>
        /// Copies content and settings but not NodeID, position, owner, connections or conditions;
        /// cloned sequences are appended to any sequences already present.
        /// </summary>
        public void CopyValues(ConversationNode copyFrom)
        {
            Description = copyFrom.Description;

            DialogText = copyFrom.DialogText;
            TextDisplayForDurationOfNode = copyFrom.TextDisplayForDurationOfNode;
            TextDisplayTime = copyFrom.TextDisplayTime;
            TextStartTime = copyFrom.TextStartTime;
            UseTextFromDialog = copyFrom.UseTextFromDialog;
            DialogReference = copyFrom.DialogReference;
            LocalizedText = copyFrom.LocalizedText;

            m_actor = copyFrom.Actor;
			m_skipPreset = copyFrom.skipPreset;
            m_canInterrupt = copyFrom.canInterrupt;
			m_addChoice = copyFrom.m_addChoice;
			m_removeChoice = copyFrom.m_removeChoice;
            m_waitForChoice = copyFrom.waitForChoice;
            m_choiceSelectionBehaviour = copyFrom.choiceSelectionBehaviour;
            
            for (int i = 0; i < copyFrom.Sequences.Count; ++i)
            {
                // Activator needs each NodeSequence subtype to have a public parameterless
                // constructor.
                var seq = Activator.CreateInstance(copyFrom.Sequences[i].GetType()) as NodeSequence;
                seq.CopyValues(copyFrom.Sequences[i]);
                CurrentSequenceID = Mathf.Max(CurrentSequenceID, seq.sequenceID);
                Sequences.Add(seq);
            }
        }
    }

	/// <summary>
	/// Link to another node by id; the target is looked up through the owning conversation each
	/// time, and, as with the node, Validate must restore that owner after loading.
	/// </summary>
	[System.Serializable]
	public class Connection
	{
		public int NodeID = -1;
        private Conversation m_conversation;
        public uint Priority = 10;

        public Connection(int id, Conversation nodeOwner)
        {
            NodeID = id;
            m_conversation = nodeOwner;
        }

		public ConversationNode GetTarget()
        {
            return m_conversation.GetNode(NodeID);
        }

        public void Validate(Conversation owner)
        {
            if (m_conversation != owner)
            {
                m_conversation = owner;
            }
        }
	}

	/// <summary>
	/// Choice text uses the localized reference when it is not null, otherwise the plain Text.
	/// </summary>
	[System.Serializable]
    public struct DialogChoice
    {
        public string Text;
        public TextReference LocalizedText;
        public bool hasLocalizedText => LocalizedText != null;
        public string dialogText
        {
            get
            {
                return hasLocalizedText ? LocalizedText.GetText() : Text;
            }
        }
		public int TargetNodeID;
    }

    [System.Serializable]
    public struct AddChoiceSetting
    {
        public int choicePreset;
        public bool forceChoiceDisplay;
        public float choiceDisplayStartTime;
        public ChoiceDisplayStyle choiceDisplayStyle;

        /// <summary>
        /// choicePreset -1 is the value hasChoices reads as no choices.
        /// </summary>
        public static readonly AddChoiceSetting Default = new AddChoiceSetting()
        {
            choicePreset = -1,
            forceChoiceDisplay = false,
            choiceDisplayStartTime = 0,
            choiceDisplayStyle = ChoiceDisplayStyle.Node_End
        };
    }

    [System.Serializable]
    public struct RemoveChoiceSetting
    {
        public bool removeChoice;
        public float removeChoiceTime;
        public ChoiceDisplayStyle choiceDisplayStyle;

        /// <summary>
        /// By default nothing is removed, and the removal time is 0.
        /// </summary>
        public static readonly RemoveChoiceSetting Default = new RemoveChoiceSetting()
        {
            removeChoice = false,
            removeChoiceTime = 0,
            choiceDisplayStyle = ChoiceDisplayStyle.After_Dialog
        };
    }
} // namespace ObvoLin.DialogSystem
