/*
 * Serializable keyframes for the expression and eye-look timelines. Frame is the start frame at
 * the owning asset's frame rate. Length widens the span used by the overlap and current-entry
 * checks.
 */
using UnityEngine;

namespace ObvoLin.Lipsync {
    [System.Serializable]
    public class TimeStampExpression {
        public int ExpressionID;
        public int Frame;
        public int Length;
        public float MixDuration = 0;
        public bool SetInstant = true;
        public float PupilSize = 1f;

        public TimeStampExpression() {

        }
    }

    [System.Serializable]
    public class TimeStampEyeDart {
        public int Frame;
        public int Length;
        public LookType Type = LookType.Dart;
        public Vector2 Direction = new Vector2(0, 0);
        public bool StopLook = false;

        public TimeStampEyeDart() {
        }

        /// <summary>
        /// The label changes only with StopLook; both forms include the name of the look type.
        /// </summary>
        public string GetLabel() {
            if (StopLook) {
                return string.Format("Stop Look : {0}", Type.ToString());
            }

            return string.Format("Look : {0}", Type.ToString());
        }
    }
}
