using System;
using Cysharp.Threading.Tasks;
using ObvoLin.Audio;
using ObvoLin.DialogSystem;
using ObvoLin.UI;
using ObvoLin.UpdateManager;
using ObvoLin.Paranormal;
using Rewired;
using RewiredConsts;
using UnityEngine;
using Action = ObvoLin.DialogSystem.Action;
using Localization = ObvoLin.Localization.Localization;

namespace ObvoLin.DialogSystem {
	/// <summary>
	/// Success_And_Finished is also a success; a check for Success alone misses it.
	/// </summary>
	public enum ConversationStartResult {
		Success,
		Failed,
		Failed_Allready_Started,
		Failed_No_Initial_Node,
		Success_And_Finished
	}
	
	public struct DialogSkipData {
		public SkipType Type;
	}
}
