/*
 * Holds a flat list of conditions linked by ID and evaluates them from the node stored as
 * m_initNode. An unset root, an empty list or a root ID that isn't found all pass as true.
 * Validate binds the conversation and sets every condition's owner, and it must run before gates
 * or owner-dependent leaves are evaluated.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
	[System.Serializable]
	public class ConditionTree
	{
		/// <summary>
		/// SerializeReference keeps each entry's concrete subclass, such as And, Or or SimStatus,
		/// together with its fields when the list is serialized.
		/// </summary>
		[SerializeField][SerializeReference]
		List<Condition> m_conditions = new List<Condition>();
		[SerializeField]
		int m_initNode = -1;

		[SerializeField]
		int m_currentNodeID = -1;

		[System.NonSerialized]
		Conversation m_conversation;

		public List<Condition> Conditions { get { return m_conditions; } }
		public Conversation Conversation { get { return m_conversation; } }

		public bool Evaluate(int nodeID)
		{
			if(m_initNode < 0 || m_conditions.Count <= 0)
				return true;

			var conditionNode = GetNode(m_initNode);
			if(conditionNode == null)
				return true;

			return conditionNode.Evaluate(nodeID);
		}

		/// <summary>
		/// Linear search that returns the first condition with a matching ID, or null.
		/// </summary>
		public Condition GetNode(int id)
		{
			for(int i = 0; i < m_conditions.Count; i++)
			{
				if(m_conditions[i].ID == id)
				{
					return m_conditions[i];
				}
			}
			return null;
		}
		public Condition GetInitNode() { return GetNode(m_initNode); }

		public int GetConditionIndex(int id)
		{
			for(int i = 0; i < Conditions.Count; i++)
			{
				if(Conditions[i].ID == id)
				{
					return i;
				}
			}
			return -1;
		}

		public void Validate(Conversation conv)
		{
			m_conversation = conv;
			for(int i = 0; i < m_conditions.Count; i++)
			{
				m_conditions[i].Validate(this);
			}
		}
	}

}
