/*
 * Static hub for running conversations. It holds the database, the registered response menu and
 * subtitle view, and the active controllers keyed by conversation ID, so each conversation ID is
 * active at most once. Update ticks every controller, then calls FinishConversation on the
 * finished ones and removes them. Starting, stopping and actor lookups go through that dictionary.
 * The UI calls forward to whichever menu or view was registered last and do nothing when none is
 * registered.
 */
using ObvoLin.Audio;
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    public static class DialogSystemInternal
    {
        private static ConversationDatabase m_database;
        private static ResponseMenu m_responseMenu;
        private static SubtitleView m_subtitleView;

        public static void RegisterResponseMenu(ResponseMenu r)
        {
            m_responseMenu = r;
        }

        public static void RegisterSubtitleView(SubtitleView r)
        {
            m_subtitleView = r;
        }

        /// <summary>
        /// Replaces any previous database and initializes it.
        /// </summary>
        public static void Init(ConversationDatabase db)
        {
            m_database = db;
            m_database.Initialize();
        }

        /// <summary>
        /// Has no effect before Init.
        /// </summary>
        public static void ResetSimStatus(bool all)
        { 
            if(m_database == null)
            {
                return;
            }
            m_database.ResetSimStatus(all);
        }

        /// <summary>
        /// With silently false, each conversation also sends its finish event, which after Stop is
        /// of the Stopped type. Both collections are cleared only after the loop, so nothing is
        /// removed during the enumeration.
        /// </summary>
        public static void StopAllConversations(bool silently)
        {
            foreach (int id in m_activeConversations.Keys)
            {
                m_activeConversations[id].Stop();
                if (!silently)
                {
                    m_activeConversations[id].FinishConversation();
                }
            }

            m_activeConversations.Clear();
            m_conversationsToRemove.Clear();
        }

        /// <summary>
        /// IDs are collected first and removed in a second loop, because a Dictionary cannot be
        /// changed while its keys are enumerated. Each match is stopped, sent its finish event and
        /// removed entirely.
        /// </summary>
        public static void StopConversationsWithActor(DialogActor a)
        {
            List<int> toRemove = new List<int>();

            foreach (int id in m_activeConversations.Keys)
            {
                if (m_activeConversations[id].conversation.currentParticipants.Contains(a))
                {
                    toRemove.Add(id);
                }
            }

            for (int i = 0; i < toRemove.Count; i++)
            {
                m_activeConversations[toRemove[i]].Stop();
                m_activeConversations[toRemove[i]].FinishConversation();
                m_activeConversations.Remove(toRemove[i]);
            }
        }

        /// <summary>
        /// Works like the overload above but skips the given controller, so a conversation that is
        /// starting or being joined does not stop itself.
        /// </summary>
        public static void StopConversationsWithActor(ConversationController ignore, DialogActor a)
        {
            List<int> toRemove = new List<int>();

            foreach (int id in m_activeConversations.Keys)
            {
                if (m_activeConversations[id] == ignore)
                {
                    continue;
                }
                if (m_activeConversations[id].conversation.currentParticipants.Contains(a))
                {
                    toRemove.Add(id);
                }
            }

            for (int i = 0; i < toRemove.Count; i++)
            {
                m_activeConversations[toRemove[i]].Stop();
                m_activeConversations[toRemove[i]].FinishConversation();
                m_activeConversations.Remove(toRemove[i]);
            }
        }

        /// <summary>
        /// Finished IDs are collected during the loop and removed afterwards, again so the
        /// dictionary is not changed mid-enumeration. FinishConversation runs before each removal.
        /// </summary>
        public static void Update(float delta)
        {
            foreach (int id in m_activeConversations.Keys)
            {
                m_activeConversations[id].Update(delta);
                if (m_activeConversations[id].IsFinished)
                {
                    m_conversationsToRemove.Add(id);
                }
            }

            for (int i = 0; i < m_conversationsToRemove.Count; i++)
            {
                m_activeConversations[m_conversationsToRemove[i]].FinishConversation();
                m_activeConversations.Remove(m_conversationsToRemove[i]);
            }
            m_conversationsToRemove.Clear();
        }

        /// <summary>
        /// Fails with a warning if a conversation with the same ID is active. Otherwise it returns
        /// true whatever Start reports. A failed or already-ended start leaves a finished
        /// controller, which the next Update removes without sending any message.
        /// </summary>
        public static bool StartConversation(Conversation c, out ConversationController controller, float startTime = 0)
        {
            if (IsConversationActive(c.conversationID))
            {
                Debug.LogWarning($"Conversation {c.conversationName} is already active.");
                controller = null;
                return false;
            }

            controller = new ConversationController(c);
            
            // Start runs before registration, so the actor scan inside Start cannot see this
            // controller.
            controller.Start(startTime, -1);

            m_activeConversations.Add(c.conversationID, controller);


            return true;
        }

        /// <summary>
        /// Registers a controller without starting it, or returns null if the ID is already active.
        /// Until the caller starts it, Update skips it, yet its ID already counts as active.
        /// </summary>
        public static ConversationController CreateConversation(Conversation c)
        {
            if (IsConversationActive(c.conversationID))
            {
                return null;
            }

            ConversationController controller = new ConversationController(c);

            m_activeConversations.Add(c.conversationID, controller);

            return controller;
        }

        public static bool IsConversationActive(Conversation c)
        {
            return IsConversationActive(c.conversationID);
        }

        public static bool IsConversationActive(int id)
        {
            return m_activeConversations.ContainsKey(id);
        }

        public static bool IsActorInConversation(DialogActor a)
        {
            foreach (int id in m_activeConversations.Keys)
            {
                if (m_activeConversations[id].conversation.currentParticipants.Contains(a))
                {
                    return true;
                }
            }

            return false;
        }

        #region Subtitles
        // ****************
        // * Subtitles!
        // ****************
        public static int DisplaySubtitle(Subtitle s)
        {
            // Returns 0 as the subtitle id when no view is registered.
            if (m_subtitleView)
            {
                return m_subtitleView.DisplaySubtitle(s);
            }
            return 0;
        }

        public static void HideSubtitle(int id)
        {
            if (m_subtitleView)
            {
                m_subtitleView.HideSubtitle(id);
            }
        }
        #endregion

        #region Choices
        // ****************
        // * Choices!
        // ****************
        public static void DisplayResponses(List<DialogChoice> choices, ConversationController controller, int nodeID)
        {
            // Choices are dropped when no response menu is registered.
            if (m_responseMenu)
            {
                m_responseMenu.DisplayResponses(choices, controller, nodeID);
            }
        }

        public static void CloseResponses()
        {
            if (m_responseMenu)
            {
                m_responseMenu.Close();
            }
        }
        #endregion

        #region Skips
        // ****************
        // * Skips!
        // ****************
        public static void DisplaySkips(List<DialogSkipData> data)
        {
            // Skips are dropped when no response menu is registered.
            if (m_responseMenu)
            {
                m_responseMenu.DisplaySkips(data);
            }
        }

        public static void HideSkips(bool skipped, SkipType t)
        {
            if (m_responseMenu)
            {
                m_responseMenu.HideSkips(skipped, t);
            }
        }
        #endregion

        // *****************
        // * Conversations
        // *****************
        private static Dictionary<int, ConversationController> m_activeConversations = new Dictionary<int, ConversationController>();
        /// <summary>
        /// IDs of conversations found finished during Update, removed after that loop ends.
        /// </summary>
        private static List<int> m_conversationsToRemove = new List<int>();

    }

}
