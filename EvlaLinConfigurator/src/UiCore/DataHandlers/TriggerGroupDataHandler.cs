using System.Globalization;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using ZenteVel.Memory;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigMng;
using EvlaLinConfigurator.UiCore.Triggers;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    /// <summary>
    /// This data handler processes a trigger group and generates the relevant action.
    /// </summary>
    public class TriggerGroupDataHandler : IDataHandler
    {
        #region fields

        /// <summary>
        /// The configuration XML frst node, containing the trigger group xml and in the case of the
        /// IO settings the bit offset of the given setting.
        /// </summary>
        private XElement _ConfigXml;

        /// <summary>
        /// An indicator if the resulting action should be convereted to a double value.
        /// This is true by default, the only time is valse is for the settings which
        /// has multiple action commands in a setting. OE.MSA003598.02 setting is the only one which is has multiple
        /// actions commands.
        /// </summary>
        private bool _ConvertToDouble = true;
        #endregion

        #region constructors

        /// <summary>
        /// overloaded constructor which receives the main configuration node.
        /// </summary>
        /// <param name="ConfigInfo">
        /// The configuration node on which to find the trigger group xml node.
        /// </param>
        public TriggerGroupDataHandler(XElement ConfigInfo)
        {
            _ConfigXml = ConfigInfo;
        }

        /// <summary>
        /// overloaded constructor which receives the main configuration node.
        /// </summary>
        /// <param name="ConfigInfo">
        /// The configuration node on which to find the trigger group xml node.
        /// </param>
        /// <param name="ConvertToDouble">
        /// An indicator of whether the resulting action needs to be converted
        /// to double or to an actions val.
        /// </param>
        public TriggerGroupDataHandler(XElement ConfigInfo, Boolean ConvertToDouble)
        {
            _ConfigXml = ConfigInfo;
            _ConvertToDouble = ConvertToDouble;
        }
        #endregion

        #region IConversion Members
        /// <summary>
        /// The convert data handler which processes the bit offset, and the trigger group.
        /// </summary>
        /// <param name="ExternalDs">The external data segment.</param>
        /// <param name="ExternalHost">The UI host.</param>
        /// <param name="Value">The input val.</param>
        /// <returns>A val containing the action(s) calculated by processing the trigger group.</returns>
        public Val Convert(
            Mem ExternalDs,
            IFindControl ExternalHost,
            Val Value)
        {
            // Convert assumes ProcessTriggerGroup returns at least one entry; an empty list throws
            // on result[0] below.
            List<string> result = TriggerGroups.ProcessTriggerGroup(
                ExternalHost, 
                _ConfigXml.Element("TriggerGroup"));

            Val newVal;

            // Convert the result action(s) to a double value.
            if (_ConvertToDouble == true)
            {
                double actionValue;
                // A first action that is not a number is ignored here and gives 0.0, parsed with
                // the invariant culture; any later actions are dropped.
                double.TryParse(result[0], NumberStyles.Float, CultureInfo.InvariantCulture, out actionValue);
                newVal = new DoubleVal(actionValue);
            }
            // Convert the result to a actions val.
            else
            {
                // The list is copied so the returned ActionsVal does not share the list that came
                // back from the trigger group.
                newVal = new ActionsVal(new List<string>(result));
            }

            return newVal;
        }

        /// <summary>
        /// Empty convert back.
        /// </summary>
        /// <param name="ExternalDs">The external data segment.</param>
        /// <param name="ExternalHost">The UI host.</param>
        /// <param name="Value">The input val.</param>
        /// <returns>throws an exception.</returns>
        public Val ConvertBack(
            Mem ExternalDs,
            IFindControl ExternalHost,
            Val Value)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
