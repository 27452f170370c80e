/*
 * Empty ScriptableObject type for the dialog system, with no fields or methods.
 */
using UnityEngine;

namespace ObvoLin.DialogSystem
{
    public class DialogObject : ScriptableObject
    {

    }
} // namespace ObvoLin.DialogSystem
