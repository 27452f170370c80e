/*
 * On enter, has the given DialogActor play the referenced dialog as 2D audio at full volume with
 * no speaker type, then calls SetEnabled(false).
 */
using ObvoLin.Audio;
using ObvoLin.DialogSystem;

namespace LanleRex
{
    public class DialogTrigger : TriggerBase
    {
        public DialogActor LanleRex;
        public DialogReference Reference;

        public override void OnEnter()
        {
            LanleRex.PlayDialog(new AudioManagerInternal.DialogPlayData() { Reference = Reference, SpeakerType = null, SpeakerTypeInt = -1, is2d = true, Volume = 1f});

            SetEnabled(false);
        }

        public override void OnExit()
        {
        }
    }
}
