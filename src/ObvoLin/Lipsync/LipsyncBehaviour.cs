using UnityEngine;

namespace ObvoLin.Lipsync {
    /// <summary>
    /// A face moved by lip-sync data. GameActor plays its voice at audioPoint, hands each line's
    /// LipsyncedAudio to OnStartLipsync, SampleLipsync (every frame, with the playback time) and
    /// SampleLastFrame, and sets dummy lips when a line has no data. The *Editor and Preview members
    /// let an editor window scrub a clip without the play loop.
    /// </summary>
    public abstract class LipsyncBehaviour : MonoBehaviour, ILookTarget {
        /// <summary>
        /// Animation tracks of the mouth and of the expression, apart so both play at once over
        /// the body's track 0.
        /// </summary>
        public const int LipsyncTrack = 1;
        public const int ExpressionTrack = 2;

        [SerializeField]
        private GameObject m_audioPoint;

        /// <summary>
        /// Where this face's voice plays; this GameObject when no point is set.
        /// </summary>
        public GameObject audioPoint {
            get { return m_audioPoint ? m_audioPoint : gameObject; }
        }

        public abstract Vector3 GetLookTarget();

        public abstract void SetLips(byte l);

        public virtual void SetLips(LipsyncLookupTable.Lips s) {
            SetLips((byte)s);
        }

        /// <summary>
        /// p is the pupil size in 0..1.
        /// </summary>
        public virtual void SetExpression(int expression, float mix, float p) {
            SetExpression(expression, mix);
            SetPupil(p);
        }

        public abstract void SetExpression(int expression, float mix);
        public abstract void SetGesture(int gesture, float mix);
        public abstract void SetPupil(float size);

        public abstract void LookPrimary(Transform p);
        public abstract void LookPrimary(Vector3 p);
        public abstract void ResetLookPrimary();
        public abstract void LookSecondary(Transform p);
        public abstract void LookSecondary(Vector3 p);
        public abstract void ResetLookSecondary();

        public abstract void OnStartLipsync(LipsyncedAudio a);
        /// <summary>
        /// t is the playback time in seconds; instant means a jump, not a step of playback.
        /// </summary>
        public abstract void SampleLipsync(LipsyncedAudio a, float t, bool instant);
        public abstract void SampleLastFrame(LipsyncedAudio a);

        public abstract void InitializeFromEditor(LipsyncTarget t);
        public abstract void ResetPreview(bool resetRig);
        public abstract void UpdatePreviewEditor(LipsyncedAudio a, float t, bool instant);
        public abstract void PreviewEyeDart(Vector2 dir);
        public abstract void SetLipsEditor(byte l, bool instant, bool useDefaultTrack = false);
        public abstract void UpdateLipsyncEditor(float delta, bool instant);
    }
}
