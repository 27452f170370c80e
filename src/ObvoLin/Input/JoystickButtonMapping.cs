/*
 * Maps input action IDs to what is shown for them: a representation string, a text form and a
 * sprite. OnEnable builds a dictionary from the Definitions array, and each getter looks an ID up
 * there. GuidStrings pairs controller names with GUID strings but is not read here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.Input
{
	[CreateAssetMenu(menuName = "ObvoLin/Input/JoystickMapping")]
	public class JoystickButtonMapping : ScriptableObject
	{
		public GuidStringPairs[] GuidStrings;


		[System.Serializable]
		public class JoystickButtonDef
		{
			public string ActionName;
			public int ActionId;
			public string Representation;
			public string TextRepresentation;
			public Sprite StaticImage;
		}

		public JoystickButtonDef[] Definitions;

		Dictionary<int, JoystickButtonDef> m_Defs;
		void OnEnable()
		{
			m_Defs = new Dictionary<int, JoystickButtonDef>();
			foreach(var d in Definitions)
			{
				// Dictionary.Add throws on a repeated ActionId, so every definition needs a unique
				// ID.
				m_Defs.Add(d.ActionId, d);
			}
		}

		public string GetAction(int id)
		{
			JoystickButtonDef d;
			if(m_Defs.TryGetValue(id, out d))
			{
				return d.Representation;
			}
			// A missing ID gives an empty string here but null from GetTextRepresentation.
			return "";
		}

		public Sprite GetActionSprite(int id)
		{
			JoystickButtonDef d;
			if(m_Defs.TryGetValue(id, out d))
			{
				return d.StaticImage;
			}
			return null;
		}

		public string GetTextRepresentation(int id)
		{
			JoystickButtonDef d;
			if(m_Defs.TryGetValue(id, out d))
			{
				return d.TextRepresentation;
			}
			return null;
		}

		[System.Serializable]
		public struct GuidStringPairs
		{
			public string ControllerName;
			public string GuidString;
		}
	}
}
