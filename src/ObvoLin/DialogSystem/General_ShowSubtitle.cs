using System;
using ObvoLin.Localization;

namespace ObvoLin.DialogSystem
{
    /// <summary>
    /// Holds the subtitle's display settings. length reports DisplayTime, so GetTotalTime for
    /// startTime 1 and DisplayTime 4 gives 5.
    /// </summary>
    [Serializable]
    [DialogMenuItem("General/Show Subtitle")]
    [DialogNameItem("Show Subtitle")]
    public class General_ShowSubtitle : NodeSequence
    {
        public float DisplayTime;
        public TextReference Text;
        public DisplayPosition Position;

        public override string displayInfo => $"Show Subtitle: {(Text != null ? Text.name : "Unset")}";

        public override float length => DisplayTime;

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
