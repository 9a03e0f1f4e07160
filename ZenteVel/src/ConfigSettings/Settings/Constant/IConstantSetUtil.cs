/*
 * Declares the single call that supplies a constant setting's bytes to store.
 */
namespace ZenteVel.ConfigSettings.Settings.Constant
{
    public interface IConstantSetUtil
    {
        byte[] GetDataToStore();
    }
}
