using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Rewired;
using Rewired.UI;
using Rewired.Integration.UnityUI;
using Rewired.Data.Mapping;
using ObvoLin.DataSystem;
using RewiredConsts;
using ObvoLin.Localization;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Receives the selected MySelectable and a discrete flag instead of a BaseEventData.
	/// </summary>
	public interface IMySelectHandler : IEventSystemHandler
	{
		void OnMySelected(UnityEngine.UI.MySelectable selected, bool discrete);
	}
}
