/*
 * Reads the event log from device memory as a task: Start takes the memory from the source task's
 * output and replaces the item list with the decoded entries. The layout comes from EventLogXml:
 * an entry point gives the first item number and the event count, the lists map item number ranges
 * to memory, and a linked-list table gives each item's successor. Items are read by following that
 * chain from the entry point for as many steps as the count says. GetInfoToReadForPrimaryLog tells
 * the caller which memory to read before starting.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using System.Linq;
using System.Threading;

using ZenteVel;
using ZenteVel.Culture;
using ZenteVel.DataHandlers;
using ZenteVel.EventLog;
using ZenteVel.Logging;
using static ZenteVel.Logging.Log;
using ZenteVel.Memory;
using ZenteVel.Tasks;

using EvlaLinConfigurator.UiCore;


namespace EvlaLinConfigurator.Main.EventLog
{
	/// <summary>
	/// Description of EventLogHandler.
	/// </summary>
	class EventLogHandler : TaskBase
	{
		private EventLogXml _EventLogXmlObj;
		/// <summary>
		/// Null until Start has run; afterwards it is always a list, empty when the log has no
		/// events or is too large.
		/// </summary>
		private List<EventLogListItem> _EventLog;

		public static EventLogHandler Create(EventLogXml LogXmlSource)
		{
			if (LogXmlSource == null) { throw new ArgumentNullException("LogXmlSource"); }

			EventLogHandler Result = new EventLogHandler();

			Result._EventLogXmlObj = LogXmlSource;
			return Result;
		}

		#region Properties

		public ConfigSource ConfigSource
		{
			get { return _EventLogXmlObj.Source; }
		}

		public List<EventLogListItem> EventLog
		{
			get { return _EventLog; }
		}

		/// <summary>
		/// The memory region to read from the device before Start, taken from the event-log XML.
		/// </summary>
		public Mem GetInfoToReadForPrimaryLog
		{
			get { return _EventLogXmlObj.GetDataToRead; }
		}

		#endregion

		private enum ELHandlerState
		{
			NotStarted,
			ProcessData,
            Finished,
            Error
        }

        #region Methods

        /// <summary>
        /// A zero count or a count larger than the lists cover leaves the log empty, and neither
        /// case fails the task.
        /// </summary>
        private void ProcessTables(Mem Data)
		{
			bool WasCanceled = false;
			List<EventLogListItem> TempEventLog = new List<EventLogListItem>();

			// Get entry point.
			byte[] EPData = _EventLogXmlObj.GetEntryPointData(Data);
			// Byte 1 of the entry point holds the number of events; byte 0 holds the first item
			// number, which Process reads.
			int NumOfEvents = EPData[1];

			if (NumOfEvents == 0)
			{
				// there are no items.
				Logger.LogEvent(LogEventType.Information, 0, "EventLogHandler>Process Tables: No events to process.");
				WasCanceled = true;
            }

			List<EventLogList> Lists = new List<EventLogList>();
			if (!WasCanceled)
			{
                Logger.LogEvent(LogEventType.Information, 0, "EventLogHandler>Process Tables: Number of entries in event log: {0}.", NumOfEvents);

                // Get lists
                Lists = _EventLogXmlObj.CreateLists();

                // The last index, count minus one, must lie inside a list; with lists covering 0
                // to 9 and 10 to 19, a count of 15 checks 14 and passes, while 25 checks 24 and
                // stops.
                EventLogList List = FindList(Lists, (NumOfEvents - 1));
                if (List == null) 
				{
					Logger.LogEvent(LogEventType.Warning, 0, "EventLogHandler>Process Tables: The size of the event log exceeds the allowed size.");
					WasCanceled = true;
                }
            }

			if (!WasCanceled)
			{
				Process(TempEventLog, Data, EPData, NumOfEvents, Lists);
            }

			// Assigned at the end so that EventLog is never seen half filled.
			_EventLog = TempEventLog;
        }

        /// <summary>
        /// Walks the linked list from the entry point, decoding one item per step until numOfEvents
        /// items are done.
        /// </summary>
        private void Process(List<EventLogListItem> eventLog, Mem data,
							byte[] linkedListEntryPoint, int numOfEvents, List<EventLogList> lists)
		{
			int NexItemNumLSB = linkedListEntryPoint[0];

			byte[] LinkedListData = _EventLogXmlObj.GetLinkedListData(data);

			for (int NumSoFar = 0; NumSoFar < numOfEvents; NumSoFar++)
			{
                // Get List
                EventLogList List = FindList(lists, NexItemNumLSB);
				
				// An item number outside every list ends the walk: one Invalid item is added and
				// the remaining events are not read.
				if (List == null) 
				{
					if (NexItemNumLSB == 222)
					{
						Logger.LogEvent(LogEventType.Warning, 0, "EventLogHandler>Process Tables: The event log entry {0} at index {1} is marked initialized.",
							NexItemNumLSB, NumSoFar);
					}
					else
					{
						Logger.LogEvent(LogEventType.Warning, 0, "EventLogHandler>Process Tables: The event log entry {0} at index {1} is outside the allowed range.",
							NexItemNumLSB, NumSoFar);
					}
						
					EventLogListItem Item = new EventLogListItem();
					Item.ListTypeCulture = "Invalid";
					eventLog.Add(Item);
					return;
                }

				// Slices one item out of the list's data; for a list starting at 10 with ItemSize
				// 8, item 12 skips 16 bytes and takes 8.
				byte[] EventLogItem = List.GetData(data).Skip((NexItemNumLSB - List.StartingEventNum) * List.ItemSize).Take(List.ItemSize).ToArray();

                if (EventLogItem == null)
				{
					Logger.LogEvent(LogEventType.Error, 0, "EventLogHandler>Process Tables: The event log item could not be found.");

					EventLogListItem Item = new EventLogListItem();
					Item.ListTypeCulture = "Invalid";
					eventLog.Add(Item);
                }
				else
				{
					_EventLogXmlObj.ProcessEventLogItem(EventLogItem, data, List.EventType, eventLog, List.TypeName);
					// Each linked-list entry is two bytes, the second holding the next item
					// number; after item 5 the next number is read from byte 11.
					NexItemNumLSB = LinkedListData[(NexItemNumLSB * 2) + 1];
                }
			}
		}

		/// <summary>
		/// A list covers the numbers from StartingEventNum up to but not including StartingEventNum
		/// plus NumOfEvents; start 10 with 5 events covers 10 to 14.
		/// </summary>
		private static EventLogList FindList(List<EventLogList> Lists, int EventNum)
		{
			foreach (var it in Lists)
				if ((it.StartingEventNum <= EventNum) && (it.StartingEventNum + it.NumOfEvents) > EventNum) 
					return it;

            return null;
        }

		#endregion

		#region TaskInfo

		#region StandardTask Methods

		public override void Start(ITask Source, CancellationToken Token)
        {
            Logger.LogEvent(LogEventType.Information, 0, "EventLogHandler>Start: Entered.");

            if (Token.IsCancellationRequested == true)
			{
				_Result = TaskResult.Fail;
				_Error = TaskError.USER_CANCELED; 

				Logger.LogEvent(LogEventType.Information, 0, "EventLogHandler>Start: Canceled.");

				OnUpdate(TaskUpdateType.Finished);
				return;
            }

            // Source must implement ITaskData and supply the event-log memory as its output.
            Mem Data = ((ITaskData)Source).GetOutputDs();
			ProcessTables(Data);

			_Result = TaskResult.Success;

			Logger.LogEvent(LogEventType.Information, 0, "EventLogHandler>Start: Finished.");

			OnUpdate(TaskUpdateType.Finished);

        }

		#endregion

		#endregion
	}
}
