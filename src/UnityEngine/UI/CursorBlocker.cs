/*
 * Registers itself with an optional selection group on enable, exposing its graphic as a cursor
 * target whose cursor type and click interaction type are both -1 and whose hover callbacks do
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Used to block UI Controller interaction.
    /// </summary>
    [RequireComponent(typeof(Graphic))]
    public class CursorBlocker : MonoBehaviour, ICursorSelectable
    {
        [SerializeField]
        private UISelectionGroup m_selectionGroup;

        [SerializeField]
        private Graphic m_graphic;

        private void Reset()
        {
            // Runs when the component is reset in the editor, filling the graphic from the Graphic
            // component that RequireComponent ensures on this object.
            m_graphic = GetComponent<Graphic>();
        }

        private void OnEnable()
        {
            // The group is optional; with none assigned, nothing is registered.
            if (m_selectionGroup)
            {
                m_selectionGroup.AddCursorSelectable(this);
            }
        }

        Graphic ICursorSelectable.targetGraphic 
        {
            get
            {
                return m_graphic;
            }
        }

        int ICursorSelectable.cursorType
        {
            get
            {
                return -1;
            }
        }

        CursorClickData ICursorSelectable.CursorClicked()
        {
            return new CursorClickData()
            {
                interactionType = -1
            };
        }

        void ICursorSelectable.CursorOver()
        {
        }

        void ICursorSelectable.CursorOut()
        {
        }
    }
}
