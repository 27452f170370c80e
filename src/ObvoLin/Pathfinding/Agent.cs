using UnityEngine;

namespace ObvoLin.Pathfinding {
	/// <summary>
	/// Reports the agent's own motion over the last frame, in the x/z plane; whatever moved it.
	/// </summary>
	public class Agent : MonoBehaviour {
		/// <summary>
		/// Speed in units per second from which the agent counts as running.
		/// </summary>
		[SerializeField] private float m_runSpeed = 4f;

		private Vector3 m_lastPosition;
		private float m_speed;
		private Vector2 m_movementDirection_2D;

		public bool isMoving => m_speed > 0f;
		public bool isRunning => m_speed >= m_runSpeed;
		public Vector2 movementDirection_2D => m_movementDirection_2D;

		private void OnEnable() {
			m_lastPosition = transform.position;
		}

		/// <summary>
		/// Measured after every Update has moved the agent.
		/// </summary>
		private void LateUpdate() {
			var diff = transform.position - m_lastPosition;
			m_lastPosition = transform.position;

			var diff_2D = new Vector2(diff.x, diff.z);
			m_speed = diff_2D.magnitude / Time.deltaTime;
			m_movementDirection_2D = diff_2D.normalized;
		}
	}
}
