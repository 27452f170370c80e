/*
 * Base dialog variable asset that registers itself with VariableLookup whenever it is enabled.
 * Subclasses override ResetVariable to restore a start value.
 */
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    public class Variable : ScriptableObject
    {
        public string Description;
        public bool ResetOnCycleReset;

        public virtual void ResetVariable()
        {
        }

        private void OnEnable()
        {
            VariableLookup.Register(this);
        }
    }
}
