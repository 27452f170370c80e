/*
 * Base class for a timed step inside a conversation node. The node calls NodeEntered to clear the
 * started and finished flags and resolve any chained predecessor, then calls Update every frame
 * with node-local time. A step starts when that time reaches startTime, or, when ChainAfter holds
 * a sequence ID, once that sequence has finished. Subclasses hook OnStart, OnUpdate and OnFinished
 * and set isFinished; NodeSkipped gives them a chance to clean up. CopyValues copies the shared
 * fields and then calls OnCopyValues for type-specific ones.
 */
using System;
using UnityEngine;
using ObvoLin.Localization;

namespace ObvoLin.DialogSystem
{
    [Serializable]
    public abstract class NodeSequence
    {
        [SerializeField]
        private int m_sequenceID = -1;

        [SerializeField, Min(0)]
        private float m_startTime = 0;

        public int ChainAfter = -1;

        public int sequenceID => m_sequenceID;
        public void SetID(int id) => m_sequenceID = id;

        public float startTime => m_startTime;
        public virtual float length => 0;

        public bool Chain => ChainAfter >= 0;

        private bool m_isActive;
        public bool isActive => m_isActive;

        [NonSerialized]
        private NodeSequence m_chainAfter;

        public virtual string displayInfo => "";

        public bool started { get; private set; }
        public bool isFinished { get; protected set; }

        public void NodeEntered(ConversationNode owner)
        {
            isFinished = false;
            started = false;

            if (Chain)
            {
                // Update reads this reference, so NodeEntered must run before the first Update of
                // a chained step.
                m_chainAfter = owner.GetSequenceByID(ChainAfter);
            }

            OnNodeEntered(owner);
        }

        protected virtual void OnNodeEntered(ConversationNode owner) { }

        public void NodeSkipped(ConversationNode owner)
        {
            OnNodeSkipped(owner);
        }

        protected virtual void OnNodeSkipped(ConversationNode owner) { }

        /// <summary>
        /// OnUpdate runs in the same frame as OnStart, so a step can finish on its first frame.
        /// OnFinished is called only from the started branch of Update.
        /// </summary>
        void Start(float nodeLocalTime, float prevTime)
        {
            OnStart();
            started = true;
           
            OnUpdate(nodeLocalTime, prevTime);
        }
        protected virtual void OnStart() { }
        protected virtual void OnFinished() { }

        public void Update(float nodeLocalTime, float prevTime)
        {
            if (isFinished)
                return;

            if (!started)
            {
                // A chained step ignores startTime and waits only on its predecessor.
                if (Chain)
                {
                    if (m_chainAfter.isFinished)
                    {
                        Start(nodeLocalTime, prevTime);
                        return;
                    }
                }
                else if (nodeLocalTime >= startTime)
                {
                    Start(nodeLocalTime, prevTime);
                    return;
                }
            }
            else
            {
                OnUpdate(nodeLocalTime, prevTime);
                if (isFinished)
                {
                    OnFinished();
                }
            }
        }

        protected virtual void OnUpdate(float nodeLocalTime, float prevTime)
        {
        }

        /// <summary>
        /// For startTime 1 and length 4 this returns 5. Chained steps still add m_startTime.
        /// </summary>
        public float GetTotalTime()
        {
            return m_startTime + length;
        }

        public void CopyValues(NodeSequence copyFrom)
        {
            m_startTime = copyFrom.m_startTime;
            ChainAfter = copyFrom.ChainAfter;
            // The resolved reference is copied too; NodeEntered resolves it again by ID.
            m_chainAfter = copyFrom.m_chainAfter;
            m_sequenceID = copyFrom.m_sequenceID;

            OnCopyValues(copyFrom);
        }

        protected virtual void OnCopyValues(NodeSequence copyFrom)
        {
        }
    }
}
