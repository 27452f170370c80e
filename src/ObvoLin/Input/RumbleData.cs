/*
 * Describes one rumble effect: its group and priority for blocking, a curve shaping intensity over
 * Time, per-motor strengths, and flags for pausing and looping.
 */
using UnityEngine;

namespace ObvoLin.Input
{
	[CreateAssetMenu(menuName = "ObvoLin/Input/RumbleData")]
	public class RumbleData : ScriptableObject
	{

		public int RumbleGroup;
		public int Priority;
		public AnimationCurve IntensityCurve;
		public float LeftMotor;
		public float RightMotor;
		public float Time;

		public bool Pausable;

		public bool IsLooped;

		public TextAsset SwitchRumbleData;

		public void GetIntensity(float currentTime, out float left, out float right)
		{
			// Normalising by Time maps playback onto the curve's 0–1 range, with clamping past the
			// end. With Time 2 and currentTime 1, t is 0.5, and each motor gets the curve value
			// scaled by its strength.
			float t = Mathf.Clamp(currentTime / Time, 0, 1);
			float i = IntensityCurve.Evaluate(t);
			right = i * RightMotor;
			left = i * LeftMotor;
		}
	}
}
