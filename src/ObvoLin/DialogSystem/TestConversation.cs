/*
 * Scene hook that starts a Conversation through DialogSystemInternal, keeps the controller it
 * hands back, and forwards skip and stop requests to it.
 */
using ObvoLin.DialogSystem;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    public class TestConversation : MonoBehaviour
    {
        public Conversation Conversation;

        ConversationController m_controller;
        public void StartConversation()
        {
            // If starting fails, any earlier controller is kept.
            if(DialogSystemInternal.StartConversation(Conversation, out var con))
            {
                m_controller = con;
            }
        }

        public void DoSkip(SkipType t)
        {
            if (m_controller != null)
            {
                m_controller.SkipCurrentNode(t);
            }
        }

        public void StopConversation()
        {
            if (m_controller != null)
            {
                m_controller.Stop();
            }
        }
    }
}
