/*
 * Two attributes, limited to classes and not inherited, which store only the name or menu path
 * given to their constructors.
 */
using System;

namespace ObvoLin.DialogSystem
{
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class DialogNameItemAttribute : Attribute
	{
		public string Name;

		public DialogNameItemAttribute(string name)
		{
			Name = name;
		}
	}

	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public class DialogMenuItemAttribute : Attribute
	{
		public string MenuPath;

		public DialogMenuItemAttribute(string path)
		{
			MenuPath = path;
		}
	}
} // namespace ObvoLin.DialogSystem
