/*
 * One on-screen subtitle line. Show records the subtitle and its ID, sets the text and turns the
 * object on.
 */
using UnityEngine;
using TMPro;
using ObvoLin.Localization;

namespace ObvoLin.DialogSystem
{
    public class SubtitleText : MonoBehaviour
    {
        [SerializeField]
        TMP_Text m_text;

        Subtitle m_subtitle;

        public bool isVisible { get; private set; }

        /// <summary>
        /// SubtitleView.HideSubtitle matches against this value, which keeps the last shown ID even
        /// after hiding.
        /// </summary>
        public int subtitleID { get; private set; }

        public void SetVisible(bool v)
        {
            isVisible = v;
            gameObject.SetActive(v);
        }

        public void Show(Subtitle t, int id)
        {
            subtitleID = id;
            m_subtitle = t;
            RefreshText();
            SetVisible(true);
        }

        void RefreshText()
        {
            // A localized subtitle carries a key that is looked up through Localization; any other
            // shows its text as is.
            if (m_subtitle.Localized)
            {
                m_text.text = ObvoLin.Localization.Localization.GetLocalizedText(m_subtitle.Text);
            }
            else
            {
                m_text.text = m_subtitle.Text;
            }
        }
    }
}
