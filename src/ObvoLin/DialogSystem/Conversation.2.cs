using Cysharp.Threading.Tasks;
using ObvoLin.Localization;
using UnityEngine;

namespace ObvoLin.DialogSystem {
	/// <summary>
	/// Unity saves these by numeric value, so add new entries at the end.
	/// </summary>
	public enum ChoiceDisplayStyle {
		Node_End,
		After_Dialog,
		Time
	}
	
	public enum ChoiceSelectionBehaviour {
		Immediate,
		Node_End
	}
}
