/*
 * Lets a conversion apply only when the current configuration's device keys pass ContainsAny
 * against the from-devices and the new configuration's device keys pass it against the to-devices.
 */
using System;
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.Utility;

namespace ZenteVel.Conversion
{
    public class DeviceCondition : ConversionCondition
    {
        #region Fields (2) 

        private List<string> _FromDevices;
        private List<string> _ToDevices;

        #endregion Fields 

        #region Constructors (1) 

        public DeviceCondition(List<string> FromDevices, List<string> ToDevices)
        {
            _FromDevices = FromDevices;
            _ToDevices = ToDevices;
        }

        #endregion Constructors 

        #region Methods (1) 
        // Public Methods (1) 

        public override bool Check(ConfigXmlInfo Current, ConfigXmlInfo New)
        {
            bool ok = true;

            // A null or empty list on either side rejects every pair, so an unconfigured condition
            // never applies. Each later test runs only while ok is still true, so DeviceKeys is
            // not read once a pair has been rejected.
            if ((_FromDevices == null) || (_ToDevices == null) ||
                (_FromDevices.Count == 0) || (_ToDevices.Count == 0))
                ok = false;

            if (ok && !Current.DeviceKeys.ContainsAny(_FromDevices))
                ok = false;

            if (ok && !New.DeviceKeys.ContainsAny(_ToDevices))
                ok = false;

            return ok;
        }

        #endregion Methods 
    }
}
