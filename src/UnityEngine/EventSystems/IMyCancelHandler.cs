/*
 * Event-system cancel handler whose OnCancel returns a bool, unlike Unity's ICancelHandler.
 */
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
	public interface IMyCancelHandler : IEventSystemHandler
	{
		bool OnCancel(BaseEventData eventData);
	}
}
