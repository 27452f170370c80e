/*
 * Selectable UI entry for one dialog choice. Init stores the choice and its menu and shows the
 * choice text; submitting or clicking hands the choice back to ResponseMenu.ResponseSelected.
 */
using ObvoLin.Input;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObvoLin.DialogSystem
{
    public class ResponseMenuItem : MySelectable
    {
        [SerializeField]
        private TMP_Text m_Text;

        DialogChoice m_choice;
        ResponseMenu m_parent;

        public override int cursorType => (int)ButtonCursorType.UIArrow;


        public void Init(DialogChoice d, ResponseMenu parent)
        {
            m_choice = d;
            m_parent = parent;

            m_Text.text = d.dialogText;
        }

        public override void OnSubmit(BaseEventData eventData)
        {
            m_parent.ResponseSelected(m_choice);
        }

        public override CursorClickData CursorClicked()
        {
            // A custom click handler takes over completely. Without one, a click acts as a submit.
            if(m_cursorClickHandler != null)
            {
                return m_cursorClickHandler.CursorClicked(this);
            }

            OnSubmit(null);
            return new CursorClickData() { interactionType = m_cursorEventType };
        }

        public override void CursorOver()
        {
            base.CursorOver();
            // Hovering moves the group's selection onto this item, keeping mouse and keyboard
            // selection in step.
            m_selectionGroup.SetCurrentSelected(this);
        }
    }
}
