/*
 * Dialog variable asset holding a runtime bool that ResetVariable sets back to InitBoolValue.
 */
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    [CreateAssetMenu(menuName = "ObvoLin/DialogSystem/Create Bool Variable")]
    [DialogMenuItem("Bool Variable")]
    public class BoolVariable : Variable
    {
        public bool InitBoolValue;

        /// <summary>
        /// Not saved with the asset, so it starts false until ResetVariable copies InitBoolValue
        /// in.
        /// </summary>
        [System.NonSerialized]
        private bool m_boolValue;

        public override void ResetVariable()
        {
            m_boolValue = InitBoolValue;
        }

        public bool boolValue
        {
            get
            {
                return m_boolValue;
            }
            set
            {
                m_boolValue = value;
            }
        }
    }
}
