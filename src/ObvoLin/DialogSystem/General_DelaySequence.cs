/*
 * Dialog step that finishes once Delay seconds of node-local time have passed since it started;
 * length reports Delay, so timeline totals include the wait.
 */
using System;

namespace ObvoLin.DialogSystem
{
    [Serializable]
    [DialogMenuItem("General/Delay")]
    [DialogNameItem("Delay")]
    public class General_DelaySequence : NodeSequence
    {
        public float Delay;

        float m_time;

        public override string displayInfo => $"Delay: {Delay}";

        public override float length => Delay;

        protected override void OnNodeEntered(ConversationNode owner)
        {
            m_time = 0;
        }

        protected override void OnUpdate(float nodeLocalTime, float prevTime)
        {
            // Deltas are summed from the start frame on, so time before the step started is not
            // counted toward Delay.
            m_time += nodeLocalTime - prevTime;

            if (m_time >= Delay)
            {
                isFinished = true;
            }
        }

        protected override void OnCopyValues(NodeSequence copyFrom)
        {
            if (copyFrom is General_DelaySequence)
            {
                var s = copyFrom as General_DelaySequence;
                Delay = s.Delay;
            }
        }
    }
}
