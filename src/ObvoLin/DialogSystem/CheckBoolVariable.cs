/*
 * Compares an assigned BoolVariable's boolValue with the expected IsTrue flag when the condition
 * tree evaluates it, and describes the check as text, or "Unset" when no variable is assigned.
 */
using UnityEngine;

namespace ObvoLin.DialogSystem
{
	[DialogMenuItem("Variables/CheckBool")]
	[DialogNameItem("Check Bool")]
	public class CheckBoolVariable : Condition
	{
		public BoolVariable Variable;
		public bool IsTrue;

		public override bool Evaluate(int nodeID)
		{
			return Variable.boolValue == IsTrue;
		}
		public override string GetConditionDescription()
		{
			if(!Variable)
				return "Unset";
			return string.Format("{0} is {1}", Variable.name, IsTrue);
		}
	}
}
