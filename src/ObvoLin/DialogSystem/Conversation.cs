/*
 * Holds a conversation's nodes, participants and preset tables, together with runtime state that
 * is not stored in the asset: current participants, the player-present flag and the registered
 * listeners. Validate binds every node to this conversation. GetSimStatus lets SimStatus
 * conditions read node display flags by node ID. Listeners receive conversation and node-entered
 * events in registration order. Save packs each node's ever-displayed flag into bits of an int
 * array, turns it into JSON, then reads that JSON back and logs the flag of each node.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
	public class Conversation : ScriptableObject
	{
		[SerializeField]
		string m_conversationName;

		[SerializeField]
		bool _instantiate = false;

		[SerializeField]
		bool _saveSimStatus = true;

		[HideInInspector]
		[SerializeField]
		int m_conversationID;

		/// <summary>
		/// Save returns at once while this is negative; otherwise its value also sets the minimum
		/// size of the bit array.
		/// </summary>
		[HideInInspector]
		public int CurrentNodeID = -1;

		public List<ConversationNode> Nodes;
		[SerializeField]
		List<DialogActor> m_participants;

		[HideInInspector]
		[SerializeField]
		SkipConfigurations[] m_skipConfigs;
		[HideInInspector]
		[SerializeField]
		DialogChoiceConfiguration[] m_choiceConfigurations;

		[HideInInspector]
		[SerializeField]
		int m_initNode = -1;

		[System.NonSerialized]
		List<DialogActor> m_currentParticipants = new List<DialogActor>();

		[System.NonSerialized]
		DialogChoiceConfiguration m_defaultChoiceConfig;

		[System.NonSerialized]
		List<IConversationListener> m_listeners = new List<IConversationListener>();

		/// <summary>
		/// Set when a player actor is added and cleared by ClearParticipants or by removing a
		/// player actor; PlayerInConversation conditions read it.
		/// </summary>
		[System.NonSerialized]
		bool m_playerInConversation;

		public enum ConversationEventType
		{
			Started,
			Stopped,
			Finished,
			CustomEvent,
			Interact,
			InteractItem
		}

		[System.Serializable]
		public struct ConversationEventData
		{
			public ConversationEventType EventType;
			public string StringData;
		}

		[System.Serializable]
		public class ConversationSaveData
		{
			public int[] SimStatus = new int[0];
		}

		[System.NonSerialized]
		InventoryItem _interactedItem;

		//properties
		public string conversationName { get { return m_conversationName; } }
		public bool instantiate { get { return _instantiate; } }
		public bool saveSimStatus { get { return _saveSimStatus; } }
		public int conversationID { get { return m_conversationID; } }
		public int initNode { get { return m_initNode; } }
		public List<DialogActor> participants { get { return m_participants; } }
		public List<DialogActor> currentParticipants { get { return m_currentParticipants; } }
		public bool playerInConversation { get { return m_playerInConversation; } }
		public InventoryItem interactedItem { get { return _interactedItem; } }

		public void SetInteractedItem(InventoryItem item)
		{
			_interactedItem = item;
		}

		public void ClearParticipants()
		{
			m_currentParticipants.Clear();
			m_playerInConversation = false;
		}

		public void AddParticipants(List<DialogActor> p)
		{
			if(p == null)
				return;

			for(int i = 0; i < p.Count; i++)
			{
				AddParticipant(p[i]);
			}
		}

		public void AddParticipant(DialogActor p)
		{
			// Removing before adding keeps each actor listed once and moves a re-added actor to
			// the end.
			m_currentParticipants.Remove(p);
			m_currentParticipants.Add(p);
			if(p.isPlayer)
			{
				m_playerInConversation = true;
			}
		}
		public void RemoveParticipant(DialogActor p)
		{
			m_currentParticipants.Remove(p);
			if(p.isPlayer)
			{
				m_playerInConversation = false;
			}
		}

		public bool IsSkipPresetValid(int index)
		{
			return index >= 0 && index < m_skipConfigs.Length;
		}

		/// <summary>
		/// Returns a reference, so callers can edit the stored preset in place. An index outside
		/// the array throws, so check it with IsSkipPresetValid first.
		/// </summary>
		public ref SkipConfigurations GetSkipPreset(int index)
		{
			return ref m_skipConfigs[index];
		}

		public bool IsChoicePresetValid(int choiceID)
		{
			if(m_choiceConfigurations == null)
				return false;
			for(int i = 0; i < m_choiceConfigurations.Length; i++)
				if(m_choiceConfigurations[i].ID == choiceID)
				{
					return true;
				}
			return false;
		}

		/// <summary>
		/// An unknown ID returns a reference to m_defaultChoiceConfig, which is not stored in the
		/// asset and is shared by every miss, so writes through it change that one shared default.
		/// </summary>
		public ref DialogChoiceConfiguration GetChoicePreset(int choiceID)
		{
			for(int i = 0; i < m_choiceConfigurations.Length; i++)
				if(m_choiceConfigurations[i].ID == choiceID)
				{
					return ref m_choiceConfigurations[i];
				}

			return ref m_defaultChoiceConfig;
		}

		public void AddListener(IConversationListener l)
		{
			// Remove-then-add prevents a listener from being registered twice.
			m_listeners.Remove(l);
			m_listeners.Add(l);
		}
		public void RemoveListener(IConversationListener l)
		{
			m_listeners.Remove(l);
		}

		public void SendConversationEvent(ConversationEventData eventData)
		{
			for(int i = 0; i < m_listeners.Count; i++)
			{
				m_listeners[i].OnConversationEvent(this, eventData);
			}
		}

		public void SendNodeEnteredEvent(int nodeID)
		{
			for(int i = 0; i < m_listeners.Count; i++)
			{
				m_listeners[i].OnNodeEntered(nodeID);
			}
		}

		public void Initialize()
		{
			Validate();
		}

		public void OnCreated(int id)
		{
			m_conversationID = id;
			m_conversationName = "Conversation " + id;
		}

		bool IsNodeIDReserved(int id)
		{
			for(int i = 0; i < Nodes.Count; i++)
				if(Nodes[i].NodeID == id)
					return true;
			return false;
		}

		/// <summary>
		/// Counts up from 0 to the first ID no node uses; nodes with IDs 0, 1 and 3 give 2.
		/// </summary>
		int GetNextAvailableNodeID()
		{
			int id = 0;
			while(IsNodeIDReserved(id))
				id++;
			return id;
		}

		public int GetNodeIndex(ConversationNode n)
		{
			return Nodes.IndexOf(n);
		}

		public ConversationNode GetNode(int nodeID)
		{
			for(int i = 0; i < Nodes.Count; i++)
			{
				if(Nodes[i].NodeID == nodeID)
				{
					return Nodes[i];
				}
			}
			return null;
		}

		/// <summary>
		/// An ID with no matching node counts as not displayed.
		/// </summary>
		public bool GetSimStatus(int nodeID, bool ever)
		{
			var node = GetNode(nodeID);
			if(node != null)
			{
				if(!ever)
					return node.nodeDisplayed;
				return node.nodeEverDisplayed;
			}
			return false;
		}

		public void Validate()
		{
			// A missing list becomes empty, so the loops here and in the other node methods don't
			// hit null.
			if(Nodes == null)
				Nodes = new List<ConversationNode>();

			for(int i = 0; i < Nodes.Count; i++)
			{
				Nodes[i].Validate(this);
			}
		}

		public void ResetSimStatus(bool all)
		{
			for(int i = 0; i < Nodes.Count; i++)
			{
				Nodes[i].ResetSimStatus(all);
			}
		}

		public void Save()
		{
			if(CurrentNodeID < 0)
				return;

			// One int holds 32 flags; a largest node ID of 40 gives ceil(41/32) = 2 ints, 64 bits.
			int maxNodeID = CurrentNodeID;
			// Starting from CurrentNodeID means the array also has room for that ID even when it
			// exceeds every node's ID.
			for(int i = 0; i < Nodes.Count; i++)
				maxNodeID = Mathf.Max(maxNodeID, Nodes[i].NodeID);
			int size = Mathf.CeilToInt((maxNodeID + 1)/32f);
			ConversationSaveData savedata = new ConversationSaveData();
			// BitArray.CopyTo into an int array puts bit k in element k/32 at position k%32, so
			// node 40 lands in element 1, bit 8.
			System.Collections.BitArray bits = new System.Collections.BitArray(size * 32);
			for(int i = 0; i < Nodes.Count; i++)
				bits.Set(Nodes[i].NodeID, Nodes[i].nodeEverDisplayed);
			savedata.SimStatus = new int[size];
			bits.CopyTo(savedata.SimStatus, 0);

			// The JSON is parsed back into a fresh object and expanded into bits again, and each
			// node's flag is logged. The length check skips any node ID beyond the loaded bits.
			string savestr = JsonUtility.ToJson(savedata);
			Debug.Log(name);
			Debug.Log(savestr);

			var loaded = new ConversationSaveData();
			JsonUtility.FromJsonOverwrite(savestr, loaded);
			var loadedBits = new System.Collections.BitArray(loaded.SimStatus);
			for(int i = 0; i < Nodes.Count; i++)
			{
				if(Nodes[i].NodeID < loadedBits.Length)
					Debug.Log(Nodes[i].NodeID + " : " + loadedBits.Get(Nodes[i].NodeID).ToString());
			}
		}
	}
}

namespace ObvoLin.DialogSystem {
	public enum ChoiceDisplayStyle {
		Node_End,
		After_Dialog,
		Time,
		After_All_Sequences
	}
	
	public enum ChoiceSelectionBehaviour {
		Immediate,
		Node_End
	}
}
