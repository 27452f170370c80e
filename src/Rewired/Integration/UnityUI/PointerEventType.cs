/*
 * Distinguishes whether a Rewired UI pointer event came from mouse or touch.
 */
namespace Rewired.Integration.UnityUI
{
	public enum PointerEventType
	{
		Mouse,
		Touch
	}
}
