using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Base of the project's selectables. It belongs to a selection group, which moves the
    /// selection along the up and down links and submits the selected one, and it is a cursor
    /// target of that group.
    /// </summary>
    public class MySelectable : MonoBehaviour, ICursorSelectable
    {
        [SerializeField]
        protected UISelectionGroup m_selectionGroup;

        [SerializeField]
        protected Graphic m_targetGraphic;

        /// <summary>
        /// Reported as the interaction type of a click.
        /// </summary>
        [SerializeField]
        protected int m_cursorEventType;

        /// <summary>
        /// When set, clicks are handed to it.
        /// </summary>
        protected ICursorClickHandler m_cursorClickHandler;

        private MySelectable m_selectableUp;
        private MySelectable m_selectableDown;

        public MySelectable selectableUp { get { return m_selectableUp; } }
        public MySelectable selectableDown { get { return m_selectableDown; } }

        public Graphic targetGraphic { get { return m_targetGraphic; } }

        /// <summary>
        /// -1 leaves the cursor as it is.
        /// </summary>
        public virtual int cursorType { get { return -1; } }

        protected virtual void OnEnable()
        {
            // Registered again on every enable; the group keeps each target once.
            if (m_selectionGroup)
            {
                m_selectionGroup.AddCursorSelectable(this);
            }
        }

        public void SetSelectableUp(MySelectable s)
        {
            m_selectableUp = s;
        }

        public void SetSelectableDown(MySelectable s)
        {
            m_selectableDown = s;
        }

        public virtual CursorClickData CursorClicked()
        {
            if (m_cursorClickHandler != null)
            {
                return m_cursorClickHandler.CursorClicked(this);
            }

            return new CursorClickData() { interactionType = m_cursorEventType };
        }

        public virtual void CursorOver()
        {
        }

        public virtual void CursorOut()
        {
        }

        /// <summary>
        /// Called by the selection group when the player submits while this is selected.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
        }
    }
}
