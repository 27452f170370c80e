/*
 * Asset holding a text key. GetText returns the raw key, not translated text.
 */
using UnityEngine;
using ObvoLin.Localization;

namespace ObvoLin.DialogSystem
{
    [CreateAssetMenu(menuName = "ObvoLin/DialogSystem/TextReference")]
    public class TextReference : ScriptableObject
    {
        public string Key;

        public string GetText()
        {
            return Key;
        }
    }
}
