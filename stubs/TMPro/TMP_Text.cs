// Stand-in for TextMesh Pro's text component: the text and its colour (plain, for running the game's scripts without TextMesh Pro).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField]
        private string m_text;

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }
    }
}
