/*
 * Selectable skip control. A click returns its SkipType as the click data for the cursor system to
 * act on; submit does nothing, and hover uses the base behaviour.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ObvoLin.DialogSystem
{
    public class SkipButton : MySelectable
    {
        public SkipType SkipType;

        public override void CursorOver()
        {
            base.CursorOver();
        }

        public override void CursorOut()
        {
            base.CursorOut();
        }

        public override CursorClickData CursorClicked()
        {
            return new CursorClickData() { interactionType = m_cursorEventType, data = SkipType };
        }

        public override void OnSubmit(BaseEventData eventData)
        {
        }
    }
}
