/*
 * Reads the event-log layout from a configuration's XML and decodes items with it. Create returns
 * null when the configuration has no event log, so callers must check. GetEntryPointData,
 * GetLinkedListData and CreateLists each build data handlers from a part of the Structure element
 * and apply them to device memory. ProcessEventLogItem looks up an item's descriptors by key and
 * turns each StandardDescriptor or StringSelectDescriptor into a data point. String selects choose
 * a Select element by the item's value, then build text from a culture string, memory bytes or a
 * default.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Text;
using System.Collections.Generic;


using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.Culture;
using ZenteVel.DataHandlers;
using ZenteVel.EventLog;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Setting;

using EvlaLinConfigurator;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.DataHandlers;


namespace EvlaLinConfigurator.Main.EventLog
{
	/// <summary>
	/// Description of EventLogXml.
	/// </summary>
	class EventLogXml
	{
		private ConfigSource _CfgSrc;
		private ICultureSource _Culture;
		private XElement _EventLogXml;

		#region Construction

		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="Source">The configuration source.</param>
		/// <param name="Culure">The culture source.</param>
		/// <returns>A instance of this class.</returns>
		internal static EventLogXml Create(ConfigSource Source, ICultureSource Culure)
		{
			EventLogXml Result = new EventLogXml(Source);
			Result._EventLogXml = Source.GetEventLogXml();

			// No event-log XML means the configuration has no event log; the caller gets null
			// instead of an instance.
			if (Result._EventLogXml == null) { return null; }
            Result._Culture = Culure;

			return Result;
        }

		private EventLogXml(ConfigSource ConfigSource)
		{
			_CfgSrc = ConfigSource;
		}

		#endregion

		#region Publics

		public ConfigSource Source
		{
			get { return _CfgSrc; }
		}

		internal ConfigXmlInfo ConfigInfo
		{
			get { return _CfgSrc.ConfigInfo; }
		}

		internal Mem GetDataToRead
		{
			get
			{
				// The event-log XML is read as a memory map, so its addresses give the memory the
				// device must supply.
				return MemMapHelper.GetAllInfoForRead(new MemMapXmlSource(_EventLogXml));
			}
		}

        /// <summary>
        /// Gets entry point data from event log memory.
        /// </summary>
        /// <param name="Data">The event log memory.</param>
        /// <returns>The data.</returns>
        public byte[] GetEntryPointData(Mem Data)
        {
            // Throws if Structure or EntryPointAddress is missing, since Element returns null and
            // the chained call fails.
            List<XElement> DescriptorXmlList = new List<XElement>(this._EventLogXml
                    .Element("Structure").Element("EntryPointAddress").Elements());

            // Build Data Handlers
            DataHandlerFactory TempDataHandlerFactory = new DataHandlerFactory(DescriptorXmlList);

            // Process raw data into datahandlers.
            Val TempvalStore = TempDataHandlerFactory.Convert(Data, null, null);

            return ValConvert.ToByteArray(TempvalStore);
        }

		/// <summary>
		/// Get the data for the linked list.
		/// </summary>
		/// <param name="Data">Device log memory.</param>
		/// <returns>A byte array.</returns>
		public byte[] GetLinkedListData(Mem Data)
		{
			List<XElement> DescriptorXmlList = new List<XElement>(
                    this._EventLogXml.Element("Structure").Element("LinkedList")
                        .Element("LinkedListAddress").Elements());

			// Build Data Handlers
			DataHandlerFactory TempDataHandlerFactory = new DataHandlerFactory(DescriptorXmlList);

			// Process raw data into datahandlers.
			Val TempvalStore = TempDataHandlerFactory.Convert(Data, null, null);

			return ValConvert.ToByteArray(TempvalStore);
		}

        /// <summary>
        /// Makes one list per List element under Structure/Lists, in document order, which is the
        /// order FindList searches.
        /// </summary>
        public List<EventLogList> CreateLists()
        {
            List<XElement> EventDescriptorXml = new List<XElement>(this._EventLogXml
                .Element("Structure").Element("Lists").Descendants("List"));

            List<EventLogList> ELists = new List<EventLogList>(EventDescriptorXml.Count);

            foreach (XElement it in EventDescriptorXml)
            {
                // Build List of Data Handler Factories
				DataHandlerFactory TempDataHandlerFactory = new DataHandlerFactory(new List<XElement>(it.Element("ListData").Elements()));

				// int.Parse throws on attribute text that is not a whole number, so each List
				// needs numeric ItemSize, StartingEventNum and NumOfEvents.
				int ItemSize = (int.Parse(ConfigSource.GetAttribute(it, "ItemSize")));
				int StartingEventNum = (int.Parse(ConfigSource.GetAttribute(it, "StartingEventNum")));
				int NumOfEvents = (int.Parse(ConfigSource.GetAttribute(it, "NumOfEvents")));

				string EventType = ConfigSource.GetAttribute(it, "EventType");
				string TypeName = ConfigSource.GetAttribute(it, "TypeName");

                // Add handlers to list.
                ELists.Add(new EventLogList(TempDataHandlerFactory, ItemSize, StartingEventNum, NumOfEvents, EventType, TypeName));
            }

            new MemMapDataHandler(null);

            return ELists;
        }

		/// <summary>
		/// ListItemDescriptor is the list's EventType; when no descriptor has that key the item is
		/// dropped and nothing is added.
		/// </summary>
		public void ProcessEventLogItem(byte[] ItemData, Mem Data, string ListItemDescriptor, List<EventLogListItem> ListItems, string ListType)
        {
            EventLogListItem TempEventLogItem = new EventLogListItem();
            TempEventLogItem.ListTypeCulture = ListType;

            List<XElement> lDescriptorEntries = GetListItemDescriptors(ListItemDescriptor);
            if (lDescriptorEntries == null)
                return;

            foreach (XElement it in lDescriptorEntries)
            {
                // Descriptors with other element names are skipped without error.
                switch (it.Name.LocalName)
                {
                    case "StringSelectDescriptor":
                        StrSelDescHandler(it, ItemData, Data, TempEventLogItem);
                        break;

                    case "StandardDescriptor":                 
                        TempEventLogItem.Add(StandardDescHandler(it, ItemData, Data));
                        break;
                }
            }

            ListItems.Add(TempEventLogItem);
        }

        #endregion

        #region StandardDescriptor
        /// <summary>
        /// Without child elements the value is the single byte at ByteOffset; with children the
        /// handlers compute it from memory, with the item bytes as input.
        /// </summary>
        private EventLogItemDataPoint StandardDescHandler(XElement StdDescXml, byte[] ItemData, Mem Data)
        {
            string Type = DescripterGetType(StdDescXml);
            int TempValue;

            if (!StdDescXml.HasElements)
            {
                TempValue = ItemData[DescripterGetByteOffset(StdDescXml)];
            }
            else
            {
                // Build List of Data Handler Factories
				DataHandlerFactory TempDataHandlerFactory = new DataHandlerFactory(new List<XElement>(StdDescXml.Elements()));

				TempValue = ValConvert.ToInt(TempDataHandlerFactory.Convert(Data, null, new ByteArrayVal(ItemData)));
            }

            // The number is stored as decimal text, so byte 0x1F becomes "31".
            return new EventLogItemDataPoint(Type, false, Convert.ToString(TempValue));
        }

        #endregion

		#region StringSelectDescriptors

		/// <summary>
		/// Gets the value from Search handlers or the byte at ByteOffset, then adds the text of the
		/// matching Select; with no match it adds Default, or nothing if Default is absent.
		/// </summary>
		private void StrSelDescHandler(XElement StrSelDescXml, byte[] ItemData, Mem Data, EventLogListItem ListItem)
		{
			string Type = DescripterGetType(StrSelDescXml);
			XElement SearchXml = StrSelDescXml.Element("Search");

			Val ValueToSearch;

			if (SearchXml != null)
			{
				// Build List of Data Handler Factories for Search XML
				DataHandlerFactory TempDataHandlerFactory = new DataHandlerFactory(
						new List<XElement>(SearchXml.Elements()));

				// Process raw data into datahandlers.
				ValueToSearch = TempDataHandlerFactory.Convert(Data, null, new ByteArrayVal(ItemData));
			}
			else
			{
				ValueToSearch = new IntVal(ItemData[DescripterGetByteOffset(StrSelDescXml)]);
			}
            XElement SelectXml = SsdGetSelectXml(ValueToSearch, StrSelDescXml, Data);
			if (SelectXml != null)
			{
				ProcessSelectXml(SelectXml, Data, Type, ListItem);
				return;
			}

			// Failover.
			string TempFailOverValue = ConfigSource.GetAttribute(StrSelDescXml, "Default");
			if (TempFailOverValue != null) 
			{
				ListItem.Add(new EventLogItemDataPoint(Type, false, TempFailOverValue));
			}
		}

		#region ProcessSelectXml methods

		/// <summary>
		/// Value starts as the placeholder {0} and becomes the culture text when CultureKey is set;
		/// a Value element then fills {0}. For culture text "Code {0}" and bytes "E12" the result
		/// is "Code E12"; with neither, the literal "{0}" is added.
		/// </summary>
		private void ProcessSelectXml(XElement SelectXml, Mem Data, string Type, EventLogListItem ListItem)
		{
			string Value = "{0}";

			// Look up user name
			string CultureKey = ConfigSource.GetAttribute(SelectXml, "CultureKey");
			if (CultureKey != null)
			{
				Value = _Culture.GetUserName(CultureKey);
			}

            XElement GetXml = SelectXml.Element("Value");
            if (GetXml != null)
            {
                // Build List of Data Handler Factories
                DataHandlerFactory TempDataHandlerFactory = new DataHandlerFactory(new List<XElement>(GetXml.Elements()));

                // Process raw data into datahandlers.
                Val TempvalStore = TempDataHandlerFactory.Convert(Data, null, null);

                String ValueString;
                // Invalid data falls back to the Value element's Default attribute.
                if (TempvalStore.IsValid == true)
				{
					ValueString = Encoding.ASCII.GetString(ValConvert.ToByteArray(TempvalStore));
				}
				else 
				{
					ValueString = ConfigSource.GetAttribute(GetXml, "Default");
				}

                Value = Value.Replace("{0}", ValueString);
            }

            ListItem.Add(new EventLogItemDataPoint(Type, true, Value));
        }

		#endregion

		#region StringSelectDescriptor Sub Methods

		/// <summary>
		/// Returns the first Select that matches, or null; a Select with a Selector element is
		/// checked only by it and never by its Selector attribute.
		/// </summary>
		private XElement SsdGetSelectXml(Val SelectorVal, XElement StrSelDescXml, Mem Data)
		{
			List<XElement> SelectXmlList = new List<XElement>(StrSelDescXml.Elements("Select"));

			foreach (XElement it in SelectXmlList)
			{
				XElement XSelector = it.Element("Selector");

				if (XSelector != null)
				{
					// Build List of Data Handler Factories for Search XML
					DataHandlerFactory TempDataHandlerFactory = new DataHandlerFactory(
							new List<XElement>(XSelector.Elements()));

					// Process raw data into datahandlers.
					Val CaseValue = TempDataHandlerFactory.Convert(Data, null, SelectorVal);

					// The case value is computed with the searched value as input, and only the
					// integer forms are compared.
					if (ValConvert.ToInt(SelectorVal) != ValConvert.ToInt(CaseValue)) { continue; }
                    
                    return it;
                }

				// The attribute is compared as text with the decimal form of the value, so 3
				// matches "3" but not "03".
				string ItemKey = ConfigSource.GetAttribute(it, "Selector");
				if (ItemKey == ValConvert.ToInt(SelectorVal).ToString())
				{
					return it;
				}
			}

			return null;
        }

		#endregion

		#endregion

		#region StandardDescriptors

		private string DescripterGetType(XElement DescripterXml)
		{
            return (ConfigSource.GetAttribute(DescripterXml, "Type"));
        }

		/// <summary>
		/// A missing or non-numeric ByteOffset gives 0, so the first item byte is used.
		/// </summary>
		private int DescripterGetByteOffset(XElement DescripterXml)
		{
            string ByteOffset = ConfigSource.GetAttribute(DescripterXml, "ByteOffset");
			if (ByteOffset == null) { return 0; }

			int ret;
			if (int.TryParse(ByteOffset, out ret)) { return ret; }
			return 0;
		}

		private List<XElement> GetListItemDescriptors(string DescripterKey)
        {
            var dl =
                from e in this._EventLogXml.Element("ListItemDescriptors").Descendants("ListItemDescriptor")
                where e.Attribute("Key").Value == DescripterKey
                select e;

            if (dl.Count() == 0)
                return null;

            // Children of every descriptor with the key are joined into one list, in document
            // order.
            return new List<XElement>(dl.Elements());
        }

        #endregion

    }
}
