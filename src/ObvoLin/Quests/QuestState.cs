/*
 * Three quest lifecycle states: inactive, active and complete.
 */
using ObvoLin.Audio;
using ObvoLin.UpdateManager;
using ObvoLin.Localization;
using Rewired;
using RewiredConsts;
using UnityEngine;

namespace ObvoLin.Quests {
	public enum QuestState {
		Inactive,
		Active,
		Complete
	}
}
