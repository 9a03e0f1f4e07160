using ZenteVel.ConfigMng;

namespace ZenteVel.Conversion
{
    /// <summary>
    /// Base class for the rules that decide whether a conversion file applies when moving settings
    /// from Current to New.
    /// </summary>
    public abstract class ConversionCondition
    {
        #region Methods (1) 
        // Public Methods (1) 

        /// <summary>
        /// Check if the conversion can be applied.
        /// </summary>
        /// <param name="Current">The current settings.</param>
        /// <param name="New">The settings to set.</param>
        public abstract bool Check(ConfigXmlInfo Current, ConfigXmlInfo New);

        #endregion Methods 
    }
}
