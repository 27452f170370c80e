/*
 * Holds where a character looks. The target comes from an ILookTarget first, then a Transform,
 * then a fixed position. Each SetTarget overload clears the object-based source it competes with.
 */
using System;
using UnityEngine;

namespace ObvoLin.Lipsync {
    [Serializable]
    public class LookData {
        public bool IsValid;
        public bool IsForced;

        public bool localPosition { get; private set; }
        private ILookTarget lookTarget;
        public Transform Target;
        public Vector3 TargetPos;
        public Vector3 worldTargetPos {
            get {
                if(lookTarget != null) {
                    return lookTarget.GetLookTarget();
                }

                // Unity's null check also treats a destroyed Transform as null, and TargetPos is
                // then returned. SetTarget(Transform) leaves TargetPos as it was.
                if (Target != null) {
                    return Target.position;
                }
                
                return TargetPos;
            }
        }
        public Vector2 Direction;
        public Vector2 StartDirection;

        public LookData(bool localPos = false) {
            localPosition = localPos;
        }
        public void SetLocal(bool l) {
            localPosition = l;
        }

        public void SetTarget(Vector3 p) {
            Target = null;
            lookTarget = null;
            TargetPos = p;
        }
        
        public void SetTarget(ILookTarget p) {
            Target = null;
            lookTarget = p;
        }
        
        public void SetTarget(Transform p) {
            lookTarget = null;
            Target = p;
        }
    }
}
