/*
 * Sender input kinds plus NotApplicable and Invalid markers; Resistance is the default.
 */
namespace ZenteVel.Sender.InputType
{
    public enum SenderType
    {
        Resistance,
        Voltage,
        Current,
        NotApplicable,
        Invalid
    }
}
