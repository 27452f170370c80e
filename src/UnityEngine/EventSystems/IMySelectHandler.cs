/*
 * Event-system handler told when a MySelectable is selected, with a flag saying whether the
 * selection was discrete.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Rewired;
using Rewired.Integration.UnityUI;
using RewiredConsts;
using ObvoLin.Localization;

namespace UnityEngine.EventSystems
{
	public interface IMySelectHandler : IEventSystemHandler
	{
		void OnMySelected(UnityEngine.UI.MySelectable selected, bool discrete);
	}
}
