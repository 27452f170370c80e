/*
 * Dialog step that writes IsTrue into a BoolVariable asset when it starts and finishes in the same
 * update. With no variable assigned it only finishes.
 */
using System;

namespace ObvoLin.DialogSystem
{
    [Serializable]
    [DialogMenuItem("Variables/Set bool")]
    [DialogNameItem("Set Bool")]
    public class SetBoolVariable : NodeSequence
    {
        public BoolVariable Variable;
        public bool IsTrue;

        public override string displayInfo => !Variable ? "Unset" : $"Set {Variable.name} to {IsTrue}";

        protected override void OnStart()
        {
            if (Variable)
            {
                Variable.boolValue = IsTrue;
            }

            // length stays 0, so this step adds nothing to its node's total time.
            isFinished = true;
        }

        protected override void OnCopyValues(NodeSequence copyFrom)
        {
            if (copyFrom is SetBoolVariable)
            {
                var b = copyFrom as SetBoolVariable;
                this.Variable = b.Variable;
                this.IsTrue = b.IsTrue;
            }
        }
    }
}
