/*
 * Wraps a SenderTable as a bindable list entry that shows a localized name and the table's y range
 * in the current display unit. CreateItems builds one entry per table, and all entries share one
 * host. The name is fetched lazily from the host's culture source and then cached. Replacing the
 * table or calling RefreshView raises change notifications for Name and Range so the bound view
 * reads them again.
 */
using System;
using System.Windows.Threading;
using System.Collections.Generic;
using ZenteVel.Sender.Table;
using ZenteVel.ConfigMng;
using ZenteVel.GUI;
using System.Windows;
using EvlaLinConfigurator.UiCore;
using ZenteVel.Sender.InputType;
using ZenteVel.Units;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.Main;

namespace EvlaLinConfigurator.UiCore
{
    public class SenderListItem : ViewBase
    {
        private SenderTable _Table;
        private IConfigUiHost _Host;

        private string _ListItemName;

        /// <summary>
        /// Fields are set directly instead of through Table, so no change notifications fire while
        /// items are being built.
        /// </summary>
        internal static List<SenderListItem> CreateItems(List<SenderTable> SenderTables, IConfigUiHost Host)
        {
            var Items = new List<SenderListItem>();
            foreach (SenderTable Table in SenderTables)
            {
                var Item = new SenderListItem();
                Item._Table = Table;
                Item._Host = Host;
                Items.Add(Item);
            }
            return Items;
        }

        public string ListItemName
        {
            get { return _ListItemName; }
            set { _ListItemName = value; }
        }

        /// <summary>
        /// Name and Range both derive from the table, so replacing it notifies both.
        /// </summary>
        internal virtual SenderTable Table
        {
            get { return _Table; }
            set
            {
                _Table = value;
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("Range");
            }
        }
        
        public string Name
        {
            get
            {
                // The looked-up name is cached; a value set through ListItemName beforehand takes
                // its place and no lookup happens.
                if (_ListItemName == null)
                {
                    _ListItemName = _Host.UiCulture.CultureSource.GetUserName(_Table.Key);
                }
                return _ListItemName;

            }
        }

        public string Range
        {
            get
            {
                if (_Table == null) return " - No table built.";

                double Min, Max;
                // The display unit is chosen by UnitTypeChooser from the table's own unit;
                // conversion runs only when the two differ.
                string uDisplayUnit = UnitTypeChooser.GetUnit(_Table.YUnit);
                if (_Table.YUnit != uDisplayUnit)
                {
                    UnitConverter.ConvertUnits(_Table.MinYVal, _Table.YUnit, uDisplayUnit, out Min);
                    UnitConverter.ConvertUnits(_Table.MaxYVal, _Table.YUnit, uDisplayUnit, out Max);
                }
                else
                {
                    Min = _Table.MinYVal;
                    Max = _Table.MaxYVal;
                }

                // Values are formatted with at most one decimal place, e.g. Min 0 and Max 12.34
                // give "0 x to 12.3 x", where x is the display unit.
                return Min.ToString("0.#") + " " + uDisplayUnit + " to " + Max.ToString("0.#") + " " + uDisplayUnit;
            }
        }

        /// <summary>
        /// Raises the same notifications as replacing the table, for when the display unit or
        /// language changes and the table stays the same.
        /// </summary>
        public void RefreshView()
        {
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("Range");
        }
    }
}
