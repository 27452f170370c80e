/*
 * Dialog step that plays an actor's voice line as 2D audio at full volume and finishes once the
 * returned audio handle reports it is done. length comes from the dialog's own length, so timeline
 * totals follow the line. Skipping the node stops the audio and drops the handle.
 */
using System;
using ObvoLin.Audio;
using static ObvoLin.Audio.AudioManagerInternal;

namespace ObvoLin.DialogSystem
{
    [Serializable]
    [DialogMenuItem("Audio/Play Dialog")]
    [DialogNameItem("Play Dialog")]
    public class PlayDialog : NodeSequence
    {
        public DialogActor Actor;
        public DialogReference Dialog;

        [NonSerialized]
        DialogAudioReference m_audio;

        public override string displayInfo => $"Play Dialog: {(Dialog != null ? Dialog.name : "Unset")}";

        public override float length => Dialog != null ? Dialog.DialogLength : 0;

        protected override void OnStart()
        {
            // With no actor or no dialog assigned, the step ends at once without playing anything.
            if (!Actor || !Dialog)
            {
                isFinished = true;
                return;
            }

            var data = new DialogPlayData()
            {
                Reference = Dialog,
                SpeakerType = null,
                SpeakerTypeInt = -1,
                is2d = true,
                Volume = 1
            };

            m_audio = Actor.PlayDialog(data);
        }

        protected override void OnNodeSkipped(ConversationNode owner)
        {
            if (m_audio != null)
            {
                m_audio.StopDialog();
                m_audio = null;
            }
        }

        protected override void OnUpdate(float nodeLocalTime, float prevTime)
        {
            // A null handle also ends the step. The handle is cleared so a later skip does not
            // stop audio again.
            if (m_audio == null || m_audio.isFinished)
            {
                isFinished = true;
                m_audio = null;
            }
        }

        protected override void OnCopyValues(NodeSequence copyFrom)
        {
            if (copyFrom is PlayDialog)
            {
                var p = copyFrom as PlayDialog;
                Actor = p.Actor;
                Dialog = p.Dialog;
            }
        }
    }
}
