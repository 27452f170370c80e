/*
 * Look-target kinds, plus an interface returning a Vector3 point to look toward.
 */
using UnityEngine;

namespace ObvoLin.Lipsync {
	public enum LookType {
		Primary,
		Secondary,
		Dart
	}
	
	public interface ILookTarget {
		Vector3 GetLookTarget();
	}
}
