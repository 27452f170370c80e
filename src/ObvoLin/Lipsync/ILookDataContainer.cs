/*
 * Exposes LookData for the primary, secondary and dart look targets.
 */
using UnityEngine;

namespace ObvoLin.Lipsync {
	public interface ILookDataContainer {
		LookData primaryTarget { get; }
		LookData secondaryTarget { get; }
		LookData dartTarget { get; }
	}
}
