using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;
using RewiredConsts;

namespace UnityEngine.UI
{
    /// <summary>
    /// The selectables of one menu. Its owner calls DoUpdate each frame while the menu is shown,
    /// and player 0's UI input then moves and submits the current selection.
    /// </summary>
    public class UISelectionGroup : MonoBehaviour
    {
        private MySelectable m_currentSelected;

        private List<ICursorSelectable> m_cursorSelectables = new List<ICursorSelectable>();

        public MySelectable currentSelected { get { return m_currentSelected; } }

        public void AddCursorSelectable(ICursorSelectable s)
        {
            if (!m_cursorSelectables.Contains(s))
            {
                m_cursorSelectables.Add(s);
            }
        }

        /// <summary>
        /// Used by the cursor, so the move is not discrete.
        /// </summary>
        public void SetCurrentSelected(MySelectable s)
        {
            SetCurrentSelected(s, false);
        }

        /// <summary>
        /// Null clears the selection. IMySelectHandlers on this object are told of each change;
        /// discrete is true for a step (navigation, or set from code) rather than a cursor move.
        /// </summary>
        public void SetCurrentSelected(MySelectable s, bool discrete)
        {
            if (s == m_currentSelected)
            {
                return;
            }
            m_currentSelected = s;

            foreach (IMySelectHandler h in GetComponents<IMySelectHandler>())
            {
                h.OnMySelected(s, discrete);
            }
        }

        /// <summary>
        /// A submit goes to the current selectable before any move in the same frame. Up is the
        /// positive vertical direction; a missing link leaves the selection where it is.
        /// </summary>
        public void DoUpdate()
        {
            if (!m_currentSelected)
            {
                return;
            }

            Player player = ReInput.players.GetPlayer(0);
            if (player.GetButtonDown(Action.UISubmit))
            {
                m_currentSelected.OnSubmit(null);
                return;
            }

            MySelectable next = null;
            if (player.GetButtonDown(Action.UIVertical))
            {
                next = m_currentSelected.selectableUp;
            }
            else if (player.GetNegativeButtonDown(Action.UIVertical))
            {
                next = m_currentSelected.selectableDown;
            }

            if (next)
            {
                SetCurrentSelected(next, true);
            }
        }
    }
}
