/*
 * Shows subtitles in a single SubtitleText slot and gives each request a rising ID. A new subtitle
 * replaces the one on screen only when its Priority is strictly higher; otherwise it is queued and
 * its ID is still returned. HideSubtitle drops an ID from the queue, hides any slot showing it,
 * and fades the group out when no slot is left visible.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    public class SubtitleView : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup m_group;

        bool m_isVisible;

        [SerializeField]
        private SubtitleText[] m_subtitles;

        private void Start()
        {
            for(int a=0; a<m_subtitles.Length;a++)
            {
                m_subtitles[a].SetVisible(false);
            }

            SetVisible(false);

            DialogSystemInternal.RegisterSubtitleView(this);
        }

        void SetVisible(bool v)
        {
            m_group.alpha = (v ? 1 : 0);
            m_isVisible = v;
        }

        SubtitleText GetSubtitleText()
        {
            return m_subtitles[0];
        }

        int m_currentSubtitleID = -1;
        int m_currentDisplayingID = -1;
        Dictionary<int,Subtitle> _queuedSubtitles = new Dictionary<int, Subtitle>();

        public int DisplaySubtitle(Subtitle s)
        {
            // IDs start at 0 because the counter starts at -1. The first request finds no
            // displaying entry, so it is shown.
            m_currentSubtitleID++;
            int id = m_currentSubtitleID;

            _queuedSubtitles.Add(id, s);

            // For example, with a priority 2 subtitle showing, a new priority 2 request is only
            // queued, while a priority 3 request takes over the slot.
            if (_queuedSubtitles.ContainsKey(m_currentDisplayingID))
            {
                if (_queuedSubtitles[m_currentDisplayingID].Priority >= s.Priority)
                {
                    //current subtitle overrides!
                    return id;
                }
            }

            m_currentDisplayingID = id;
            GetSubtitleText().Show(s, id);
            SetVisible(true);
            return id;         
        }

        public void HideSubtitle(int id)
        {
            // Hiding the displayed subtitle does not bring a queued one onto the screen.
            if (_queuedSubtitles.ContainsKey(id))
            {
                _queuedSubtitles.Remove(id);
            }
            bool anyVisible = false;
            for(int a=0; a<m_subtitles.Length; a++)
            {
                if (m_subtitles[a].subtitleID == id)
                {
                    m_subtitles[a].SetVisible(false);
                }
                anyVisible |= m_subtitles[a].isVisible;
            }
            SetVisible(anyVisible);
        }
    }
}
