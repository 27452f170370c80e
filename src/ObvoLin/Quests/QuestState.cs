using System.StringExtensions;
using Cysharp.Threading.Tasks;
using ObvoLin.Audio;
using ObvoLin.CutsceneSystem;
using ObvoLin.DataSystem;
using ObvoLin.Interaction;
using ObvoLin.Paranormal;
using ObvoLin.UpdateManager;
using ObvoLin.Localization;
using ObvoLin.SaveSystem;
using Rewired;
using RewiredConsts;
using UnityEngine;
using UnityEngine.Assertions;

namespace ObvoLin.Quests {
	/// <summary>
	/// Inactive is the zero value, so an unset state reads as Inactive; keep it first.
	/// </summary>
	public enum QuestState {
		Inactive,
		Active,
		Complete
	}
}
