using UnityEngine;

namespace LanleRex
{
    /// <summary>
    /// The player the bird attacks: a point to dive at, a life that one dive takes, and the
    /// ground line the player stands on, which the bird's shadow follows.
    /// </summary>
    public class Player : MonoBehaviour
    {
        public Camera Cam;

        public Transform AttackPoint;

        /// <summary>
        /// World points of the ground line, ordered by x.
        /// </summary>
        public Vector2[] Ground;

        public bool isDead { get; private set; }

        /// <summary>
        /// On the right of the camera's centre, the bird comes from the right.
        /// </summary>
        public Transform GetAttackPos(out bool attackOnRight)
        {
            attackOnRight = transform.position.x > Cam.transform.position.x;

            return AttackPoint;
        }

        /// <summary>
        /// A dive kills a living player and misses a dead one; returns whether it killed.
        /// </summary>
        public bool OnAttacked()
        {
            if (isDead)
                return false;

            isDead = true;

            return true;
        }

        /// <summary>
        /// Left of the line gives the first segment and right of it the last.
        /// </summary>
        public void GetSegmentByX(float x, out Vector2 a, out Vector2 b)
        {
            var i = 1;
            while (i < Ground.Length - 1 && Ground[i].x < x)
                i++;

            a = Ground[i - 1];
            b = Ground[i];
        }
    }
}
