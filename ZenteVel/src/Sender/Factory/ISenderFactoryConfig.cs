using ZenteVel.Sender.InputType;

namespace ZenteVel.Sender.Factory
{
    /// <summary>
    /// Device specific configurations for the Table Factory
    /// </summary>
    public interface ISenderFactoryConfig
    {
        /// <summary>
        /// Get the default input type for a given Analog Device Key
        /// </summary>
        AnalogInputType GetInputTypeForSender(byte DeviceKey);

        /// <summary>
        /// Converts AnalogYaxisUnitTypes enum string names to their numerical equivalent (based on enumeration order)
        /// </summary>
        int GetYaxisUnitTypeAsInt(string YaxisUnitType);

        /// <summary>
        /// Converts the numerica representation of AnalogYaxisUnitTypes enum
        /// to its string name/key.
        /// </summary>
        string GetYaxisUnitTypeAsKey(int YaxisUnitType);
    }
}
