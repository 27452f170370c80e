using UnityEngine;

namespace LanleRex
{
    /// <summary>
    /// Passes Unity's 2D trigger messages to OnEnter/OnExit while enabled. Unity sends them to
    /// disabled behaviours too, hence the check.
    /// </summary>
    public abstract class TriggerBase : MonoBehaviour, ITrigger
    {
        public abstract void OnEnter();
        public abstract void OnExit();

        public void SetEnabled(bool e)
        {
            enabled = e;
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (enabled)
                OnEnter();
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (enabled)
                OnExit();
        }
    }
}
