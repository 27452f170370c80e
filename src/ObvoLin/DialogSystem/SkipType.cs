/*
 * Three dialog skip kinds: Fast, Slow and ToThePoint.
 */
using ObvoLin.Audio;
using ObvoLin.DialogSystem;
using ObvoLin.Localization;
using UnityEngine;

namespace ObvoLin.DialogSystem {
	public enum SkipType { Fast, Slow, ToThePoint }
}
