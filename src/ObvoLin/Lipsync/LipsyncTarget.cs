using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

namespace ObvoLin.Lipsync {
    /// <summary>
    /// Maps one character rig: lip codes and expression IDs to its animation names, its pupil slots and
    /// look-at constraints, and the eye center the look directions are measured from. The TryGet
    /// lookups are ready once the asset is loaded.
    /// </summary>
    [CreateAssetMenu(menuName = "ObvoLin/Lipsync/LipsyncTarget")]
    public class LipsyncTarget : ScriptableObject {
        [Serializable]
        public class Lip {
            public byte lip;
            [SpineAnimation] public string animation;
        }

        [Serializable]
        public class Expression {
            public int id;
            [SpineAnimation] public string animation;
        }

        public Lip[] Lips = new Lip[0];
        public Expression[] Expressions = new Expression[0];

        /// <summary>
        /// Slots whose bones are scaled by the pupil size.
        /// </summary>
        public string[] Pupils = new string[0];
        /// <summary>
        /// Bone scale at pupil size 0 and 1; the default 0.5 lies halfway.
        /// </summary>
        public float PupilScaleMin = 0.5f;
        public float PupilScaleMax = 1.5f;

        /// <summary>
        /// Transform constraints that move the pupils toward their target bone.
        /// </summary>
        public string[] PupilControllers = new string[0];
        /// <summary>
        /// Name of both the slot and the point attachment marking the center between the eyes.
        /// </summary>
        public string EyeCenter;
        public float EyeCenterMultiplier = 1f;
        public float LookZMultiplier = 1f;
        public string[] PreviewSkins = new string[0];

        private Dictionary<byte, string> m_lipLookup = new Dictionary<byte, string>();
        private Dictionary<int, Expression> m_expressionLookup = new Dictionary<int, Expression>();

        public bool hasPupils {
            get { return Pupils.Length > 0; }
        }

        /// <summary>
        /// Readies the lookups whenever the asset is loaded, so the editor preview finds them too.
        /// </summary>
        private void OnEnable() {
            Initialize();
        }

        /// <summary>
        /// A later entry with the same code replaces an earlier one.
        /// </summary>
        public void Initialize() {
            m_lipLookup.Clear();
            for (int i = 0; i < Lips.Length; i++) {
                m_lipLookup[Lips[i].lip] = Lips[i].animation;
            }

            m_expressionLookup.Clear();
            for (int i = 0; i < Expressions.Length; i++) {
                m_expressionLookup[Expressions[i].id] = Expressions[i];
            }
        }

        public bool TryGetLip(byte l, out string animation) {
            return m_lipLookup.TryGetValue(l, out animation);
        }

        public bool TryGetExpression(int id, out Expression e) {
            return m_expressionLookup.TryGetValue(id, out e);
        }

        /// <summary>
        /// Example: 0.5 gives 1 with the default range.
        /// </summary>
        public float GetPupilSize(float size) {
            return Mathf.Lerp(PupilScaleMin, PupilScaleMax, size);
        }
    }
}
