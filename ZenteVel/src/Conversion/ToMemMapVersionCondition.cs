/*
 * Lists six comparison operators for testing a memory map version; Equal is the default.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenteVel.Conversion
{
    public enum ToMemMapVersionCondition
    {
        Equal,
        NotEqual,
        GreaterOrEqual,
        Greater,
        Less,
        LessOrEqual
    }
}
