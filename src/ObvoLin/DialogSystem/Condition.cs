/*
 * Defines the nodes of a ConditionTree, which link to each other by integer ID rather than by
 * reference. And and Or gates store child IDs and look each child up through the owning tree's
 * GetNode at evaluation time. Leaf conditions test a fixed flag, whether the player is in a
 * conversation, or whether a conversation node has been displayed. The nodeID handed to Evaluate
 * passes down unchanged through the gates to every leaf. m_owner is set only by Validate, so
 * ConditionTree.Validate must run before any evaluation that needs the owner.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
	[System.Serializable]
	public class Condition
	{
		/// <summary>
		/// -1 marks a condition with no ID yet. The tree finds nodes by this value, and gates store
		/// it in their Children lists.
		/// </summary>
		public int ID = -1;
		public Vector2 Position;

		/// <summary>
		/// Gates and the fallback paths of PlayerInConversation and SimStatus dereference m_owner,
		/// so it must already be set by Validate.
		/// </summary>
		protected ConditionTree m_owner;

		public virtual bool canHaveChildred { get { return false; } }
		public virtual List<int> children { get { return null; } }

		public void Validate(ConditionTree owner)
		{
			if(this.m_owner != owner)
			{
				this.m_owner = owner;
			}
		}

		public void SetID(int id)
		{
			ID = id;
		}

		/// <summary>
		/// The base condition always passes, so a plain Condition acts as true inside a gate.
		/// </summary>
		public virtual bool Evaluate(int nodeID)
		{
			return true;
		}

		public virtual void RemoveConnection(int nodeID) { }
		public virtual bool HasConnection(int nodeID)
		{ return false; }
		public virtual void AddConnection(int nodeID) { }

		public virtual string GetConditionDescription()
		{
			return "";
		}
	}

	[DialogMenuItem("Logic/And")]
	[DialogNameItem("And")]
	public class Logic_AndGate : Condition
	{
		public List<int> Children = new List<int>();
		public override bool canHaveChildred { get { return true; } }
		public override List<int> children { get { return Children; } }

		/// <summary>
		/// Starts from true and ANDs in every child with no early exit, so all children are
		/// evaluated. An empty gate returns true; children giving true and false give false.
		/// </summary>
		public override bool Evaluate(int nodeID)
		{
			bool v = true;
			for(int i = 0; i < Children.Count; i++)
			{
				var child = m_owner.GetNode(Children[i]);
				v &= child.Evaluate(nodeID);
			}
			return v;
		}

		/// <summary>
		/// Removes only the first match; this is enough because AddConnection keeps the list free
		/// of duplicates.
		/// </summary>
		public override void RemoveConnection(int nodeID)
		{
			for(int i = 0; i < Children.Count; i++)
			{
				if(Children[i] == nodeID)
				{
					Children.RemoveAt(i);
					return;
				}
			}
		}

		public override bool HasConnection(int nodeID)
		{
			for(int i = 0; i < Children.Count; i++)
			{
				if(Children[i] == nodeID)
				{
					return true;
				}
			}
			return false;
		}

		public override void AddConnection(int nodeID)
		{
			// Rejects a link to the gate itself and any ID it already holds, so each child appears
			// at most once.
			if(nodeID == ID || HasConnection(nodeID))
				return;
			Children.Add(nodeID);
		}
	}

	[DialogMenuItem("Logic/Or")]
	[DialogNameItem("Or")]
	public class Logic_OrGate : Condition
	{
		public List<int> Children = new List<int>();
		public override bool canHaveChildred { get { return true; } }
		public override List<int> children { get { return Children; } }

		public override bool Evaluate(int nodeID)
		{
			// Starts from false and ORs in every child, so an empty Or gate returns false and
			// every child is evaluated even after one is true.
			bool v = false;
			for(int i = 0; i < Children.Count; i++)
			{
				var child = m_owner.GetNode(Children[i]);
				v |= child.Evaluate(nodeID);
			}
			return v;
		}

		public override void RemoveConnection(int nodeID)
		{
			for(int i = 0; i < Children.Count; i++)
			{
				if(Children[i] == nodeID)
				{
					Children.RemoveAt(i);
					return;
				}
			}
		}

		public override bool HasConnection(int nodeID)
		{
			for(int i = 0; i < Children.Count; i++)
			{
				if(Children[i] == nodeID)
				{
					return true;
				}
			}
			return false;
		}

		public override void AddConnection(int nodeID)
		{
			if(nodeID == ID || HasConnection(nodeID))
				return;
			Children.Add(nodeID);
		}
	}

	[DialogMenuItem("General/Dummy")]
	[DialogNameItem("Dummy")]
	public class DummyCondition : Condition
	{
		public bool IsTrue;

		public override bool Evaluate(int nodeID)
		{
			return IsTrue;
		}

		public override string GetConditionDescription()
		{
			return string.Format("IsTrue : {0}", IsTrue);
		}
	}

	[DialogMenuItem("General/PlayerInConversation")]
	[DialogNameItem("PlayerInConversation")]
	public class PlayerInConversation : Condition
	{
		public Conversation Conversation;
		public bool IsInConversation = true;

		public override bool Evaluate(int nodeID)
		{
			// An explicitly assigned conversation takes precedence. Otherwise the owner tree's
			// conversation is used, and the result is false when the tree has none.
			if(Conversation)
				return Conversation.playerInConversation == IsInConversation;
			return m_owner.Conversation != null && m_owner.Conversation.playerInConversation == IsInConversation;
		}

		public override string GetConditionDescription()
		{
			if(Conversation == null)
			{
				if(IsInConversation)
					return "Player in this conversation";
				return "Player not in this conversation";
			}

			if(IsInConversation)
				return string.Format("Player in conversation {0}", Conversation.name);
			return string.Format("Player not in conversation {0}", Conversation.name);
		}
	}

	[DialogMenuItem("General/SimStatus")]
	[DialogNameItem("SimStatus")]
	public class SimStatus : Condition
	{
		public enum Status
		{
			Displayed,
			Not_Displayed,
			Ever_Displayed,
			Not_Ever_Displayed
		}

		public bool ThisID;
		public int NodeID;
		public Conversation	Conversation;
		public Status Condition;

		public override bool Evaluate(int nodeID)
		{
			// The Ever variants read nodeEverDisplayed and the others read nodeDisplayed. The Not
			// variants invert the result: for Not_Ever_Displayed, a node that was ever shown gives
			// result true, so the condition returns false.
			bool ever = Condition == Status.Ever_Displayed || Condition == Status.Not_Ever_Displayed;
			// ThisID substitutes the node being evaluated for the stored NodeID, but only on the
			// owner-conversation path; with an explicit Conversation, NodeID is always used.
			bool result = Conversation != null ? Conversation.GetSimStatus(NodeID, ever) : m_owner.Conversation.GetSimStatus(ThisID ? nodeID : NodeID, ever);
			if(Condition == Status.Displayed || Condition == Status.Ever_Displayed)
				return result;
			return !result;
		}

		public override string GetConditionDescription()
		{
			if(Conversation)
				return string.Format("Node {0} in {1} is {2}", NodeID, Conversation.name, Condition);
			if(ThisID)
				return string.Format("ThisID is {0}", Condition);
			return string.Format("Node {0} is {1}", NodeID, Condition);
		}
	}
}
