using System;
using System.Linq;

using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;

namespace ZenteVel.Package.Conversion
{
    /// <summary>
    /// Data handler that reads a property value of an element and returns it as an action value. 
    /// </summary>
    public class SetValueToProperty_ActionDataHandler : IDataHandler
    {
        private string _SettingKey;
        private PropertyId _PropertyId;
        
        /// <summary>
        /// Call constructor to build data handler correctly.
        /// <param name="SettingKey">The key of the element. This is used to find the element in external host.</param>
        /// <param name="PropertyId">The general purpose property ID to read the value from. </param>
        /// </summary>
        public SetValueToProperty_ActionDataHandler(string SettingKey, PropertyId PropertyId)
        {
            _SettingKey = SettingKey;
            _PropertyId = PropertyId;
        }
        
        /// <summary>
        /// It gets element data. 
        /// <param name="ExternalHost">Host used to find the element.</param>
        /// </summary>
        public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            // If no control is found under the key, or it cannot give values, an empty action
            // value is returned instead of an error.
            if ((ExternalHost.FindControl(_SettingKey) is IGetVal elem) == false)
            {
                return new ActionsVal();
            }

            var val = elem.GetVal(_PropertyId);

            // A property the element does not hold yields an empty action value, so callers never
            // see a null result.
            if (val == null)
            {
                return new ActionsVal();
            }

            // The value is wrapped in the action syntax, for example a value of 5 becomes
            // "[Value][=][5]"; it relies on ToString of the returned value.
            return new ActionsVal("[Value][=][" + val.ToString() + "]");
        }
        
        /// <summary>
        /// Not supported. 
        /// </summary>
        public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            // This handler only reads from an element, so the reverse direction always throws.
            throw new NotSupportedException();
        }
    }
}
