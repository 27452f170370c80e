/*
 * Serializable pairing of a SkipType with a target node ID for dialog.
 */
using System;
using ObvoLin.Audio;
using ObvoLin.DialogSystem;
using UnityEngine;
using UnityEngine.UI;

namespace ObvoLin.DialogSystem {
	[Serializable]
	public struct SkipConfiguration {
		public SkipType SkipType;
		public int TargetNodeID;
	}
}
