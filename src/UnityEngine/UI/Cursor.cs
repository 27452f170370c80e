/*
 * UI cursor contracts: ICursor gives its position in unscaled screen, screen and viewport space
 * plus an event camera; selectables get hover in and out and return click data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ICursor
	{
		Vector2 unscaledScreenPosition { get; }
		Vector2 screenPosition { get; }
		Vector2 viewportPosition { get; }
		Camera eventCamera { get; }
	}
	
	public interface ICursorSelectable : IEventSystemHandler
	{
		Graphic targetGraphic { get; }
		int cursorType { get; }
		CursorClickData CursorClicked();
		void CursorOver();
		void CursorOut();
	}
	
	public interface ICursorClickHandler : IEventSystemHandler
	{
		CursorClickData CursorClicked(ICursorSelectable selectable);
	}
}
