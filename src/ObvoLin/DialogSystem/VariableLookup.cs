/*
 * Static registry of enabled Variable assets. ResetVariables resets the ones flagged
 * ResetOnCycleReset, or every registered one when all is true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ObvoLin.DialogSystem
{    
    public static class VariableLookup
    {
        static List<Variable> _lookup = new List<Variable>();

        public static void Register(Variable v)
        {       
            // Removing first keeps a re-enabled asset from being listed twice.
            _lookup.Remove(v);
            _lookup.Add(v);
        }

        public static void ResetVariables(bool all)
        {
            for(int a=0; a<_lookup.Count; a++)
            {
                if (_lookup[a].ResetOnCycleReset || all)
                {
                    _lookup[a].ResetVariable();
                }
            }
        }        
    }
}
