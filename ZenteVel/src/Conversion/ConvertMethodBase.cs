using System;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;

namespace ZenteVel.Conversion
{
    /// <summary>
    /// Pairs the setting key to write with the data handler that produces its value.
    /// </summary>
    public class ConvertMethodBase
    {
        #region Fields (2) 

        private string _NewSetting;
        private IDataHandler _Convert;

        #endregion Fields 

        #region Constructors (1) 

        public ConvertMethodBase(string NewSetting, IDataHandler Converter)
        {
            // Store the converter function.
            _Convert = Converter;

            // Store the new setting to write.
            _NewSetting = NewSetting;
        }

        #endregion Constructors 

        #region Properties (1) 

        public string AppliedSettingKey
        {
            get { return _NewSetting; }
        }

        #endregion Properties 

        #region Methods (1) 
        // Public Methods (1) 

        /// <summary>
        /// It is expected that the caller immediately consume or copy the returning value.
        /// </summary>
        public Val GetActions(IFindControl Host)
        {
            // Only the host is passed; the other two arguments are always null.
            return _Convert.Convert(null,Host,null);
        }

        #endregion Methods 
    }
}
