/*
 * Two kinds of variable: Offset or List.
 */
using System.Collections.Generic;

namespace EvlaLinConfigurator.UiCore.Variables
{
    public enum VariableType
    {
        Offset,
        List
    }
}
