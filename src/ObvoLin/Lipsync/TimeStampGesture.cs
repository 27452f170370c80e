/*
 * Serializable keyframes for the gesture and lip timelines. A lip key has no Length and lasts
 * until the next key.
 */
using UnityEngine;

namespace ObvoLin.Lipsync {
    [System.Serializable]
    public class TimeStampGesture {
        public int GestureID;
        public int Frame;
        public int Length;
        public float MixDuration = 0;

        public TimeStampGesture() {

        }
    }

	[System.Serializable]
	public class TimeStampLips {
        public byte LipID;
        public int Frame;

		public TimeStampLips() { 

		}
	}
}
