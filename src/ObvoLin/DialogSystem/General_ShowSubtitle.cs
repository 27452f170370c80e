using System;
using ObvoLin.Localization;

namespace ObvoLin.DialogSystem
{
    /// <summary>
    /// Shows Text as a localized subtitle for DisplayTime seconds, counted from when the step
    /// itself starts. length reports DisplayTime, so GetTotalTime for startTime 1 and
    /// DisplayTime 4 gives 5.
    /// </summary>
    [Serializable]
    [DialogMenuItem("General/Show Subtitle")]
    [DialogNameItem("Show Subtitle")]
    public class General_ShowSubtitle : NodeSequence
    {
        public float DisplayTime;
        public TextReference Text;
        public DisplayPosition Position;

        float m_time;
        int m_subtitleId;

        public override string displayInfo => $"Show Subtitle: {(Text != null ? Text.name : "Unset")}";

        public override float length => DisplayTime;

        protected override void OnNodeEntered(ConversationNode owner)
        {
            m_time = 0;
        }

        protected override void OnStart()
        {
            m_subtitleId = DialogSystemInternal.DisplaySubtitle(new Subtitle()
            {
                Localized = true,
                Text = Text.GetText()
            });
        }

        /// <summary>
        /// Hides the subtitle when the node is skipped or stopped, so it does not outlast the step.
        /// </summary>
        protected override void OnNodeSkipped(ConversationNode owner)
        {
            if (started)
            {
                DialogSystemInternal.HideSubtitle(m_subtitleId);
            }
        }

        protected override void OnUpdate(float nodeLocalTime, float prevTime)
        {
            m_time += nodeLocalTime - prevTime;

            if (m_time >= DisplayTime)
            {
                DialogSystemInternal.HideSubtitle(m_subtitleId);
                isFinished = true;
            }
        }

        protected override void OnCopyValues(NodeSequence copyFrom)
        {
            if (copyFrom is General_ShowSubtitle)
            {
                var s = copyFrom as General_ShowSubtitle;
                this.DisplayTime = s.DisplayTime;
                this.Text = s.Text;
                this.Position = s.Position;
            }
        }

        public enum DisplayPosition
        {
            Auto,
            Top,
            Bottom,
        }
    }
}
