/*
 * Declares filling a byte array and checking data at a given position.
 */
namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    public interface IRepeatGrpFill
    {
        void Fill(byte[] ArrayToFill);

        bool Check(int Position, byte[] Data);
    }
}
