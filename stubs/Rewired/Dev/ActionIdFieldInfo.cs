// Stand-in for Rewired's action id attribute (Rewired.Dev): marks the generated action constants with their category and name.
using System;

namespace Rewired.Dev
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ActionIdFieldInfo : Attribute
    {
        public string categoryName { get; set; }
        public string friendlyName { get; set; }
    }
}
