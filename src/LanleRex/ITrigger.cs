/*
 * Contract for objects notified on entering and leaving a trigger.
 */
using UnityEngine;

namespace LanleRex
{
	public interface ITrigger 
	{
		void OnEnter();
		void OnExit();
	}
}
