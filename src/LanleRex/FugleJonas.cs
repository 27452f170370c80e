/*
 * Runs a swooping bird attack on the player as a small state machine. Attack places the bird at
 * one end point, and Update dives it toward the player's attack position. On arrival, the player's
 * OnAttacked result chooses between a KILL animation and an immediate fly-off toward the other end
 * point. A shadow follows the bird along the player's ground segment and is scaled and faded by
 * the bird's height. The bird and its shadow are hidden in Start, and again when the flight ends
 * or StopInstant is called.
 */
using ObvoLin.Audio;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace LanleRex
{
    public class FugleJonas : MonoBehaviour
    {
        public Player LanleRex;

        public SkeletonAnimationPP Animation;

        public Transform StartPoint;
        public Transform EndPoint;

        public float AttackSpeed = 10f;
        public float RotationAdd = -90f;
        public float RotationAddLeft = -90f;

        /// <summary>
        /// In None, Attack is allowed; AttackDown and AttackUp are moved in Update. Killin has no
        /// Update case and waits for the KILL animation's Complete callback.
        /// </summary>
        private State _state;

        public SpriteRenderer Shadow;

        public Vector2 ShadowScaleMin;
        public Vector2 ShadowScaleMax;

        public Vector2 ShadowAlphaMinMax;

        /// <summary>
        /// Height at and beyond which the shadow uses ShadowScaleMin and the x value of
        /// ShadowAlphaMinMax.
        /// </summary>
        public float ShadowMaxDistance;

        [SpineBone(dataField = "Animation")]
        public string MouthBoneName;

        private Bone _mouthBone;

        public enum State
        {
            None,
            AttackDown,
            AttackUp,
            Killin,
        }

        private void Start()
        {
            Animation.gameObject.SetActive(false);

            Shadow.gameObject.SetActive(false);

            _mouthBone = Animation.skeleton.FindBone(MouthBoneName);

            Animation.UpdateWorld += JonasSkeletonUpdate;
        }

        private void JonasSkeletonUpdate(ISkeletonAnimation animated)
        {
        }

        private Transform attackPos;

        private Transform startPos;
        private Transform endPos;

        /// <summary>
        /// Ignored unless the bird is idle. The attack side swaps the start and end points and
        /// mirrors the skeleton, so the bird enters from one end and leaves at the other.
        /// </summary>
        public void Attack()
        {
            if (_state != State.None)
                return;

            _state = State.AttackDown;

            attackPos = LanleRex.GetAttackPos(out var attackOnRight);

            startPos = attackOnRight ? EndPoint : StartPoint;

            endPos = attackOnRight ? StartPoint : EndPoint;

            Animation.transform.position = startPos.position;

            Animation.gameObject.SetActive(true);

            UpdateShadow();

            Shadow.gameObject.SetActive(true);

            Animation.state.SetAnimation(0, "Dive", true);

            Animation.skeleton.ScaleX = attackOnRight ? -1 : 1f;

            AudioManagerInternal.PlayOneShot("event:/Birdscreech");

        }

        public void StopInstant()
        {
            _state = State.None;

            Animation.gameObject.SetActive(false);
            Shadow.gameObject.SetActive(false);
        }

        private void Update()
        {
            switch (_state)
            {
                case State.AttackDown:
                    DoAttack();
                    break;
                case State.AttackUp:
                    DoFlee();
                    break;
            }
        }

        private void DoAttack()
        {
            var dir = attackPos.position - Animation.transform.position;

            var delta = dir.normalized * AttackSpeed * Time.deltaTime;

            // Atan2 in radians times 180/PI gives degrees. For example, straight down, dir (0,-1),
            // is -90, and with RotationAdd -90 the bird is turned to -180. A mirrored skeleton
            // uses RotationAddLeft instead.
            var angle = Mathf.Atan2(dir.y, dir.x) / Mathf.PI * 180f;

            Animation.transform.eulerAngles = new Vector3(0f, 0f, angle + (Animation.skeleton.ScaleX < 0 ? RotationAddLeft : RotationAdd));

            var finished = false;
            // If this step would reach or pass the target, it is cut to the remaining vector, so
            // the bird lands exactly on the target. For example, AttackSpeed 10 at 0.02 s per
            // frame moves 0.2, so a remaining 0.15 snaps.
            if (delta.magnitude >= dir.magnitude)
            {
                delta = dir;
                finished = true;
            }

            var pos = Animation.transform.position;
            pos += delta;
            Animation.transform.position = pos;

            UpdateShadow();

            if (finished)
            {
                if (LanleRex.OnAttacked())
                {
                    // Killin holds the bird still until KILL completes. The callback then starts
                    // the flee, and Fly is queued to loop after KILL.
                    Animation.state.SetAnimation(0, "KILL", false).Complete += (e) => { _state = State.AttackUp; };

                    Animation.state.AddAnimation(0, "Fly", true, 0f);

                    _state = State.Killin;

                }
                else
                {
                    Animation.state.SetAnimation(0, "Fly", false);

                    _state = State.AttackUp;
                }

            }
        }

        private void DoFlee()
        {
            var dir = endPos.position - Animation.transform.position;
            var delta = dir.normalized * AttackSpeed * Time.deltaTime;

            var angle = Mathf.Atan2(dir.y, dir.x) / Mathf.PI * 180f;

            Animation.transform.eulerAngles = new Vector3(0f, 0f, angle + (Animation.skeleton.ScaleX < 0 ? RotationAddLeft : RotationAdd));

            var finished = false;
            if (delta.magnitude >= dir.magnitude)
            {
                delta = dir;
                finished = true;
            }

            var pos = Animation.transform.position;
            pos += delta;
            Animation.transform.position = pos;

            UpdateShadow();

            if (finished)
            {
                _state = State.None;

                Animation.gameObject.SetActive(false);
                Shadow.gameObject.SetActive(false);
            }
        }

        private void UpdateShadow()
        {
            // The shadow's y is interpolated along the ground segment under the bird, clamped to
            // the segment's ends, and the shadow is rotated to the segment's slope.
            LanleRex.GetSegmentByX(Animation.transform.position.x, out var a, out var b);
            var segment = (b - a);
            var ratio = Mathf.Clamp01((Animation.transform.position.x - a.x) / (b.x - a.x));
            var ySnap = (a + (b - a) * ratio).y;
            var nAngle = Mathf.Atan2(segment.y, segment.x) / Mathf.PI * 180f;

            // Height uses the shadow's y from before this call moves it. Closeness is 1 on the
            // ground and 0 at ShadowMaxDistance or above. For example, a height of 2 with a max of
            // 4 gives 0.5, halfway between the two scales and between the two alpha values.
            var distToShadow = Animation.transform.position.y - Shadow.transform.position.y;
            distToShadow = 1f - Mathf.Clamp01(distToShadow / ShadowMaxDistance);

            var scale = ShadowScaleMin + (ShadowScaleMax - ShadowScaleMin) * distToShadow;

            var alpha = ShadowAlphaMinMax.x + (ShadowAlphaMinMax.y - ShadowAlphaMinMax.x) * distToShadow;

            Shadow.transform.localScale = scale;

            var col = Shadow.color;
            col.a = alpha;
            Shadow.color = col;

            var pos = Shadow.transform.position;
            pos.x = Animation.transform.position.x;
            pos.y = ySnap;

            Shadow.transform.position = pos;

            var eAngles = Shadow.transform.eulerAngles;
            eAngles.z = nAngle;
            Shadow.transform.eulerAngles = eAngles;
        }
    }
}
