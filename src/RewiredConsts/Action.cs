/*
 * Names the Rewired action ids as integer constants, so input code can query actions by name
 * instead of raw numbers. Gameplay actions sit in the Default category with ids 5 through 23, and
 * menu navigation in the UI category with ids 1 through 4. Each value must equal the id the
 * matching action has in the Rewired input configuration, or a query reads a different action.
 */
using UnityEngine;
using Rewired;
using Rewired.Dev;

namespace RewiredConsts
{
	public static class Action
	{
		/// <summary>
		/// Being const, each value is copied into calling code at compile time, so changing one
		/// needs every dependent assembly rebuilt; the attribute only records category and friendly
		/// name as metadata.
		/// </summary>
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int Horizontal = 5;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int Vertical = 6;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int CursorHorizontal = 7;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action1")]
		public const int CursorVertical = 8;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int Mouse_Interact = 9;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int SkipFast = 10;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int SkipSlow = 11;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int SkipToPoint = 12;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int Mouse_CancelInteract = 13;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int ToggleInventory = 14;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int ToggleWaitUI = 15;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int ResetCycle = 16;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int Run = 17;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int Interact = 18;
		/// <summary>
		/// No constant here uses id 19; UseItem follows Interact directly.
		/// </summary>
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int UseItem = 20;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int NavigateInteractionHorizontal = 21;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int NavigateInteractionVertical = 22;
		[ActionIdFieldInfo(categoryName="Default", friendlyName="Action0")]
		public const int ToggleQuests = 23;
		[ActionIdFieldInfo(categoryName="UI", friendlyName="UIHorizontal")]
		public const int UIHorizontal = 1;
		[ActionIdFieldInfo(categoryName="UI", friendlyName="UIVertical")]
		public const int UIVertical = 2;
		[ActionIdFieldInfo(categoryName="UI", friendlyName="UISubmit")]
		public const int UISubmit = 3;
		[ActionIdFieldInfo(categoryName="UI", friendlyName="UICancel")]
		public const int UICancel = 4;
	}
}
