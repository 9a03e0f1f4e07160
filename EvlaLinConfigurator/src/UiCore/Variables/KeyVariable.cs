/*
 * Turns one named placeholder into a string for each instance number. Each constructor fixes the
 * kind, Offset with a linear formula or List with an indexed entry, and GetValue dispatches on
 * that kind. Placeholder gives the braced text that callers replace with the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvlaLinConfigurator.UiCore.Variables
{
    /// <summary>
    /// One named placeholder that produces a string per instance number, either from a linear
    /// formula or by indexing a list.
    /// </summary>
    public class KeyVariable
    {
        private string _VarName;
        /// <summary>
        /// Set only by the constructors; Offset makes GetValue read _Offset and _Gain, and List
        /// makes it read _Values.
        /// </summary>
        private VariableType _Type;
        private int _Offset;
        private int _Gain = 1;
        private List<string> _Values;

        /// <summary>
        /// True only when the text both starts with "{" and ends with "}", so "{Idx}" passes but
        /// "Idx}" does not.
        /// </summary>
        public static bool IsVariable(string VariableName)
        {
            return VariableName.StartsWith("{", StringComparison.InvariantCultureIgnoreCase) && VariableName.EndsWith("}", StringComparison.InvariantCultureIgnoreCase);
        }

        public KeyVariable(string VarName, int Offset, int Gain)
        {
            _Type = VariableType.Offset;
            _VarName = VarName;
            _Offset = Offset;
            _Gain = Gain;
        }

        public KeyVariable(string VarName, List<string> Values)
        {
            _Type = VariableType.List;
            _VarName = VarName;
            // The list reference is stored as given, so later changes to the caller's list change
            // the values returned.
            _Values = Values;
        }

        public string Name => _VarName;

        /// <summary>
        /// For name "Idx" this gives "{Idx}", while Name stays without braces.
        /// </summary>
        public string Placeholder => "{" + _VarName + "}";

        public string GetValue(int Instance)
        {
            switch (_Type)
            {
                case VariableType.Offset:
                    return OffsetGetValue(Instance);
                case VariableType.List:
                    return ListGetValue(Instance);
                default:
                    return null;
            }
        }

        private string OffsetGetValue(int Instance)
        {
            // Offset 100, Gain 4, instance 2 gives "108".
            return (_Offset + (Instance * _Gain)).ToString();
        }

        private string ListGetValue(int Instance)
        {
            // Instances are zero-based; an index outside the list returns null.
            return _Values == null || _Values.Count() == 0 || _Values.Count() < (Instance + 1)
                ? null
                : _Values[Instance];
        }


    }
}
