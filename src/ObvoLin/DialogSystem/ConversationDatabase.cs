/*
 * Groups the Conversation assets and passes Initialize, ResetSimStatus and Save on to each of them
 * in list order. Lookups by name or ID scan the list linearly, so the first match wins and a miss
 * gives false or null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
	[CreateAssetMenu(menuName = "ObvoLin/DialogSystem/ConversationDatabase")]
	public class ConversationDatabase : ScriptableObject
	{
		public List<Conversation> Conversations;

		[HideInInspector]
		[SerializeField]
		int m_currentConversationID = -1;
		
		public void Initialize()
		{
			for(int i = 0; i < Conversations.Count; i++)
				Conversations[i].Initialize();
		}

		public bool HasConversation(string conversationName)
		{
			for(int i = 0; i < Conversations.Count; i++)
				if(Conversations[i].conversationName == conversationName)
					return true;
			return false;
		}

		public Conversation GetConversationByID(int id)
		{
			for(int i = 0; i < Conversations.Count; i++)
			{
				if(Conversations[i].conversationID == id)
				{
					return Conversations[i];
				}
			}
			return null;
		}
		
		public void ResetSimStatus(bool all)
		{
			for(int i = 0; i < Conversations.Count; i++)
			{
				Conversations[i].ResetSimStatus(all);
			}
		}

		public void Save()
		{
			for(int i = 0; i < Conversations.Count; i++)
			{
				Conversations[i].Save();
			}
		}
	}
}
