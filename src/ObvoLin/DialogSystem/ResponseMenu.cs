/*
 * Unity UI that shows a conversation's dialog choices and its skip options. DisplayResponses
 * builds one pooled item per choice, in order, links their up and down navigation and shows the
 * group. When an item reports a choice, ResponseSelected closes the menu, passes the choice and
 * stored node ID to the controller, then notifies listeners. DisplaySkips turns on skip options by
 * type, and HideSkips clears them and can tell listeners which skip was taken. The menu registers
 * itself with DialogSystemInternal on Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ObvoLin.Input;

namespace ObvoLin.DialogSystem
{
    public class ResponseMenu : MonoBehaviour
    {
        [SerializeField]
        CanvasGroup m_group;

        [SerializeField]
        CanvasGroup m_skipGroup;

        [SerializeField]
        UISelectionGroup m_selectionGroup;

        [SerializeField]
        UISelectionGroup m_selectionGroupSkip;

        [SerializeField]
        ResponseMenuItem m_responseItemTemplate;

        [SerializeField]
        RectTransform m_responseContainer;

        [SerializeField]
        GameObject m_skipFast;
        [SerializeField]
        GameObject m_skipSlow;
        [SerializeField]
        GameObject m_skipToPoint;

        /// <summary>
        /// Items on screen now. CleanUp moves them, deactivated, into the pool, and AddResponse
        /// takes from the front of the pool before cloning the template.
        /// </summary>
        List<ResponseMenuItem> m_responseItemInstances = new List<ResponseMenuItem>();
        List<ResponseMenuItem> m_responseItemPool = new List<ResponseMenuItem>();

        bool m_isVisible;
        bool m_isSkipVisible;

        List<IResponseMenuListener> _listeners = new List<IResponseMenuListener>();

        public bool isSkipVisible => m_isSkipVisible;

        /// <summary>
        /// Removing before adding means a listener registered twice appears once, moved to the end.
        /// </summary>
        public void AddListener(IResponseMenuListener l)
        {
            _listeners.Remove(l);
            _listeners.Add(l);
        }

        public void RemoveListener(IResponseMenuListener l)
        {
            _listeners.Remove(l);
        }

        private void Start()
        {
            // The template stays inactive; its clones are turned on in AddResponse.
            m_responseItemTemplate.gameObject.SetActive(false);
            SetVisible(false);
            // Clears all three skip objects. With skipped false, no listener is told and the
            // SkipType argument has no effect.
            HideSkips(false, SkipType.Fast);

            DialogSystemInternal.RegisterResponseMenu(this);
        }

        void SetVisible(bool v)
        {
            m_group.alpha = (v ? 1 : 0);
            m_group.blocksRaycasts = v;
            m_isVisible = v;
        }

        void SetSkipVisible(bool v)
        {
            // Only alpha changes here. Unlike SetVisible, raycast blocking on the skip group is
            // left as it is.
            m_skipGroup.alpha = (v ? 1 : 0);
            m_isSkipVisible = v;
        }

        // Update is called once per frame
        void Update()
        {
            // Selection input is polled only for visible groups, so a hidden menu ignores
            // navigation.
            if (m_isVisible)
            {
                m_selectionGroup.DoUpdate();
            }

            if (m_isSkipVisible)
            {
                m_selectionGroupSkip.DoUpdate();
            }            
        }

        public void DisplaySkips(List<DialogSkipData> data)
        {
            // Only turns objects on. Types missing from data keep their current state until
            // HideSkips resets them, and an empty list hides the skip group.
            for (int a = 0; a < data.Count; a++)
            {
                switch (data[a].Type)
                {
                    case SkipType.Fast:
                        m_skipFast.SetActive(true);
                        break;
                    case SkipType.Slow:
                        m_skipSlow.SetActive(true);
                        break;
                    case SkipType.ToThePoint:
                        m_skipToPoint.SetActive(true);
                        break;
                }
            }

            SetSkipVisible(data.Count > 0);
        }

        public void HideSkips(bool skipped, SkipType t)
        {
            m_skipToPoint.SetActive(false);
            m_skipFast.SetActive(false);
            m_skipSlow.SetActive(false);
            SetSkipVisible(false);

            // Listeners hear of a skip only when skipped is true; hiding for any other reason
            // stays silent.
            if (skipped)
            {
                for (int a = 0; a < _listeners.Count; a++)
                {
                    _listeners[a].DialogSkipped(t);
                }
            }
        }

        public void DisplayResponses(List<DialogChoice> choices, ConversationController controller, int nodeID)
        {
            // A second call while the menu is visible is logged and ignored, leaving the current
            // choices and controller in place. Close or ResponseSelected must run first.
            if (m_isVisible)
            {
                Debug.LogError("Response menu already active");
                return;
            }

            m_nodeID = nodeID;
            m_controller = controller;

            BuildResponses(choices);

            SetVisible(true);
        }

        void CleanUp()
        {
            for (int a = 0; a < m_responseItemInstances.Count; a++)
            {
                m_responseItemInstances[a].gameObject.SetActive(false);
            }

            // Items go back to the pool in display order, so the next build reuses them in that
            // same order.
            m_responseItemPool.AddRange(m_responseItemInstances);
            m_responseItemInstances.Clear();
        }

        void BuildResponses(List<DialogChoice> choices)
        {
            CleanUp();

            for (int a = 0; a < choices.Count; a++)
            {
                AddResponse(choices[a], a);
            }

            // Links navigation in a ring: with three items, down from the last goes to the first
            // and up from the first goes to the last. A single item gets no links, and one reused
            // from the pool drops those it had.
            if (m_responseItemInstances.Count > 1)
            {
                for (int a = 0; a < m_responseItemInstances.Count; a++)
                {
                    var next = a < m_responseItemInstances.Count - 1 ? m_responseItemInstances[a + 1] : m_responseItemInstances[0];
                    m_responseItemInstances[a].SetSelectableDown(next);
                    next.SetSelectableUp(m_responseItemInstances[a]);
                }
            }
            else if (m_responseItemInstances.Count == 1)
            {
                m_responseItemInstances[0].SetSelectableDown(null);
                m_responseItemInstances[0].SetSelectableUp(null);
            }

            // With no choices nothing gets selected, though DisplayResponses still shows the
            // group.
            if (m_responseItemInstances.Count > 0)
            {
                m_selectionGroup.SetCurrentSelected(m_responseItemInstances[0], true);
            }
        }

        void AddResponse(DialogChoice choice, int responseNum)
        {
            ResponseMenuItem instance;
            if (m_responseItemPool.Count > 0)
            {
                instance = m_responseItemPool[0];
                m_responseItemPool.RemoveAt(0);
            }
            else
            {
                instance = Instantiate(m_responseItemTemplate, Vector3.zero, Quaternion.identity);
                instance.transform.SetParent(m_responseContainer, false);
            }

            // Sets this item's order among the container's children by its choice index; a reused
            // item is already parented there.
            instance.transform.SetSiblingIndex(responseNum);
            instance.gameObject.SetActive(true);
            instance.Init(choice, this);

            m_responseItemInstances.Add(instance);
        }

        ConversationController m_controller;
        int m_nodeID;

        public void Close()
        {
            m_controller = null;
            // The selection is cleared before hiding so no item stays selected in the group.
            m_selectionGroup.SetCurrentSelected(null, true);
            SetVisible(false);
        }

        public void ResponseSelected(DialogChoice c)
        {
            // The controller is held locally because Close clears m_controller. Closing before
            // OnChoiceSelected lets the controller open a new menu without hitting the
            // already-active check. m_nodeID survives Close.
            var controller = m_controller;
            Close();

            controller.OnChoiceSelected(c, m_nodeID);
            // Listeners are told only after the controller has handled the choice.
            for (int a = 0; a < _listeners.Count; a++)
            {
                _listeners[a].ResponseSelected(c);
            }
        }
    }
}
