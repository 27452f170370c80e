/*
 * Static registry of editor listeners that are told when a conversation node is being displayed;
 * null entries are skipped.
 */
using System.Collections.Generic;

namespace ObvoLin.DialogSystem
{
    public static class ConversationEditorInterface
    {
        private static List<IConversationEditor> m_listeners = new List<IConversationEditor>();

        public static void AddListener(IConversationEditor e)
        {
            // Removing first keeps each listener in the list once and moves a re-added one to the
            // end.
            m_listeners.Remove(e);
            m_listeners.Add(e);
        }

        public static void RemoveListener(IConversationEditor e)
        {
            m_listeners.Remove(e);
        }

        public static void DisplayingNode(Conversation conversation, int nodeID, bool displaying)
        {
            for(int i = 0; i < m_listeners.Count; i++)
            {
                if(m_listeners[i] != null)
                {
                    m_listeners[i].DisplayingNode(conversation, nodeID, displaying);
                }
            }
        }
    }
}
