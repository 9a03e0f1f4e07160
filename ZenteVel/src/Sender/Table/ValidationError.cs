/*
 * Outcomes of checking a sender table; NoError is first, so it is the default value zero.
 */
namespace ZenteVel.Sender.Table
{
    public enum ValidationError
    {
        NoError,
        TableEmpty,
        SinglePair,
        XNegative,
        YUnder,
        YOver,
        ResOhmsLow,
        ResOhmsHigh,
        ResOhmsInvalidNum,
        DuplicateXVal,
        XvalSaturated,
        TableTypeMismatch
    }
}
