using ZenteVel.DataHandlers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using ZalnoRix.Buffers;
using ZenteVel.ConfigSettings.Evaluation;

namespace ZenteVel.DataMon
{
	/// <summary>
	/// Provide the DataMon protocol over DbCan on a CAN port
	/// </summary>
	public class DataMonProtocol
	{
		const int GROUP_ZERO_IDENT  =192;
		const int GROUP_ONE_IDENT   =193;
		const int GROUP_THREE_IDENT =195;
		const int TIME_OUT_MS = 200;

		private readonly IBuffer _Source;
		private DateTime   _GroupDateTime;

		private byte[]		_Group0Temp = null;
		private byte[]		_Group1Temp = null;
		private byte[]		_Group3Temp = null;

		/// <summary>
		/// The number of messages arriving in the protocol.
		/// </summary>
		private int         _MsgsArrived      = 0;
		/// <summary>
		/// Number of messages that were recieved in this group previously.
		/// </summary>
		private int         _MsgsArrivedPrevious = 0;

		/// <summary>
		/// The number of times the message grouping timer has been called.
		/// </summary>
		private int         _TimerCalls = 0;

		readonly Timer       _Timer;


		readonly ConcurrentQueue<byte[]> _RecievedDataQueue = new ConcurrentQueue<byte[]>();

		readonly ConcurrentQueue<DateTime> _RecievedDateTimeQueue = new ConcurrentQueue<DateTime>();

		private readonly object _CriticalSection = new object();
		private readonly object _LinkedListLock = new object();

		readonly LinkedList<DataFrame> _DataFrames = new LinkedList<DataFrame>();

		private readonly DataMonSource _dataSink;
		public DataMonProtocol(IBuffer dataFrom, DataMonSource dataTo)
        {
			_Source = dataFrom;
			_dataSink = dataTo;

			_Source.SetNotifyAction(IncommingData);
			_Timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
		}

		/// <summary>
		/// <para>Handle when data arrives</para>
		/// </summary>
		private void IncommingData()
		{
			// Reading from the buffer happens before the lock is taken; only the grouping state is
			// guarded by _CriticalSection.
			HandleIncommingMsgs();
			try
			{

				Monitor.Enter(_CriticalSection);
				StoreNextMessage();
			}
			finally
			{
				Monitor.Exit(_CriticalSection);
			}
		}

		private void TimerCallback(object state)
		{
			try
			{
				Monitor.Enter(_CriticalSection);
				OnGroupTimerElapsed();
			}
			finally
			{
				Monitor.Exit(_CriticalSection);
			}
		}



		/// <summary>
		/// Assumes correct sizes of incommming messages
		/// </summary>
		void HandleIncommingMsgs()
		{
			// Messages are a fixed 63 bytes; until a whole message is buffered nothing is read, so
			// a partial message waits for the next notification.
			if (_Source.GetNumOfBytesInRxBuffer() >= 63)
			{
				DateTime dateTime = DateTime.UtcNow;
				var returnOk = true;

				var data = new byte[63];
				for (int i = 0; i < data.Length; i++)
				{
					// If a read fails partway, the bytes already taken are dropped and nothing is
					// queued, so the rest of that message is read later as a new one.
					returnOk = _Source.GetByte(out data[i]);

					if (returnOk == false)
					{
						break;
					}
				}

				if (returnOk == true)
				{
					// Data and time are queued in matching order; StoreNextMessage dequeues one of each, so
					// both queues must always be filled together.
					_RecievedDataQueue.Enqueue(data);
					_RecievedDateTimeQueue.Enqueue(dateTime);
				}
			}
		}

		private void StoreNextMessage()
		{
			var gotMessage = _RecievedDataQueue.TryDequeue(out var data);
			var gotTime = _RecievedDateTimeQueue.TryDequeue(out var time);

			if ((gotMessage == true) & (gotTime == true))
			{
				// Byte 5 holds the group identifier; unknown identifiers are still counted toward
				// the group but store nothing.
				switch (data[5])
				{
					case GROUP_ZERO_IDENT:
						{
							_Group0Temp = data;
							break;
						}
					case GROUP_ONE_IDENT:
						{
							_Group1Temp = data;
							break;
						}
					case GROUP_THREE_IDENT:
						{
							_Group3Temp = data;
							break;
						}
				}

				// The first message of a group fixes the frame time and starts the 200 ms window;
				// later messages only raise the count.
				if (_MsgsArrived == 0)
				{
					_GroupDateTime = time;
					_MsgsArrivedPrevious = 1;
					_TimerCalls = 1;
					_Timer.Change(TIME_OUT_MS, Timeout.Infinite);
				}

				_MsgsArrived++;
			}
		}

		private void OnGroupTimerElapsed()
		{
			/*As long as more messages keep arriving on the protocol, continue the calling cycle*/
			if((_MsgsArrived> _MsgsArrivedPrevious) & (_TimerCalls<3))
            {
				_MsgsArrivedPrevious = _MsgsArrived;
				_TimerCalls++;

				_Timer.Change(TIME_OUT_MS, Timeout.Infinite);
				return;
			}

			
			// The counters are reset before SaveFrame so the next arriving message starts a new
			// group.
			_TimerCalls = 0;
			_MsgsArrived = 0;
			_MsgsArrivedPrevious = 0;

			SaveFrame();
		}

		/// <summary>
		/// Associate the message groups together and save
		/// </summary>
		void SaveFrame()
		{
			GroupZero grp0 = null;
			GroupOne grp1 = null;
			GroupThree grp3 = null;

			var listDataMonGrp = new List<IDataMonGrp>(3);

			if (_Group0Temp != null)
			{
				grp0 = new GroupZero(_Group0Temp);
				listDataMonGrp.Add(grp0);
			}

			if (_Group1Temp != null)
			{
				var temperatureUnit = "F";
				var flowRateUnit = "gph";

				// Group one's units come from group zero when both arrived in the same frame;
				// otherwise F and gph are used.
				if(grp0 != null)
                {
					temperatureUnit = ((UnitVal)grp0.GetDataParameter("com_ralsanix_data_temperatureUnit")).Value;
					flowRateUnit = ((UnitVal)grp0.GetDataParameter("com_ralsanix_data_fluidFlowRateUnit")).Value;
                }


				grp1 = new GroupOne(_Group1Temp, temperatureUnit,flowRateUnit);
				listDataMonGrp.Add(grp1);
			}

			if (_Group3Temp != null)
			{
				grp3 = new GroupThree(_Group3Temp);
				listDataMonGrp.Add(grp3);
			}

			var datalog = new DataFrame(_GroupDateTime, listDataMonGrp);

			// The stored messages are cleared so that a group type missing from the next frame is
			// not carried over from this one.
			_Group0Temp = null;
			_Group1Temp = null;
			_Group3Temp = null;

			_dataSink.Add(datalog);
		}
	}

	/// <summary>
	/// Associate a complete frame of up to 3 messages to a date time
	/// </summary>
	public class DataFrame : IDataMonGrp
	{
		private readonly DateTime _dateTime;
		private readonly List<IDataMonGrp> _dataGroups;

		/// <summary>
		/// Associate the Date and time to the message group.
		/// </summary>
		public DataFrame(DateTime dateAndTime, List<IDataMonGrp> groups)
		{
			_dateTime = dateAndTime;
			_dataGroups = groups ?? throw new ArgumentNullException("groups");
		}

		public Val GetDataParameter(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}

			Val returnval = null;
			// Groups are searched in the order they were added, so the first group that knows a
			// key gives its value.
			foreach(var grp in _dataGroups)
            {
				returnval = grp.GetDataParameter(key);
				if(returnval != null)
                {
					break;
                }
            }

			return returnval;
		}

		/// <summary>
		/// Obtain the date and time of this message grouping.
		/// </summary>
		public Val GetVal(ZenteVel.ConfigSettings.Evaluation.PropertyId property)
		{
			Val returnVal;
			// Only the frame time is given here; every other property yields null.
			if (property == PropertyId.Time_DateTime)
			{
				returnVal = new DateTimeVal(_dateTime);
			}
			else
			{
				returnVal = null;
			}

			return returnVal;
		}

	}


}
