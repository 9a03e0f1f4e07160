using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using IxriLix.Main.Logging;
using ZenteVel.Logging;

namespace IxriLix.Main.Sch.Library
{
    /// <summary>
    /// Read/write delay gap controller. Notify to wait correct amount of time between communications.
    /// 
    /// Baud rates can become unsynchronised causing bytes to be lost if messages are sent to rapidly.
    /// For example for a 9600baud rate message sent at 25ms then bytes will be lost.
    /// </summary>
    class ReadWriteRateControl
    {
        /// <summary>
        /// Milliseconds to wait per byte after a write. Example: 64 bytes written gives a 1152 ms
        /// gap before the next permission is granted.
        /// </summary>
        private const int WRITE_BYTE_DELAY = 18;
        private const int READ_BYTE_DELAY = 1;

        private Timer _Timer;
        private int _PassTime;
        private Stopwatch _Counter = new Stopwatch();
        /// <summary>
        /// Only the latest request's completion source is kept, so Cancel and the timer act on the
        /// most recent GetReadWritePermission call.
        /// </summary>
        private TaskCompletionSource<bool> _Tcs;

        public ReadWriteRateControl()
        {
            this._Timer = new Timer(TimeOutEvent, null, Timeout.Infinite, Timeout.Infinite);

            if (Stopwatch.IsHighResolution)
            {
                RcDLog.Logger.LogEvent(LogEventType.Detail, "ReadWriteRateControl>Create. StopWatch is high resolution.");
            }
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.Detail, "ReadWriteRateControl>Create. StopWatch is not high resolution.");
            }
        }

        /// <summary>
        /// Cancels any pending requests.
        /// </summary>
        internal void Cancel()
        {
            if (_Tcs != null)
            {
                _Tcs.TrySetResult(false);
            }

            RcDLog.Logger.LogEvent(LogEventType.Detail, "ReadWriteRateControl>Cancel.");
        }

        /// <summary>
        /// Check permissions for current state...
        /// </summary>
        internal Task<bool> GetReadWritePermission(ReadWriteType PermissionType, int NumberOfBytes)
        {
            _Tcs = new TaskCompletionSource<bool>();

            // A gap of 0, as at the start or after a zero-byte packet,
            // allows the call straight away.
            if (_Counter.ElapsedMilliseconds >= _PassTime || _PassTime == 0)
            {
                Notify(PermissionType, NumberOfBytes);
                _Tcs.TrySetResult(true);
                return _Tcs.Task;
            }

            // The timer fires after the rest of the gap. The gap for this request is counted
            // from now and includes that remaining wait.
            long remaining = _PassTime - _Counter.ElapsedMilliseconds;
            _Timer.Change(remaining, Timeout.Infinite);
            Notify(PermissionType, NumberOfBytes);
            _PassTime += (int)remaining;
            return _Tcs.Task;
        }

        /// <summary>
        /// Event has timed out, reset ticks and allow next read/writes.
        /// </summary>
        private void TimeOutEvent(object state)
        {
            RcDLog.Logger.LogEvent(LogEventType.Detail, "ReadWriteRateControl>TimeOutEvent.");
            // One-shot: the timer is disarmed so that it fires once per delayed permission.
            _Timer.Change(Timeout.Infinite, Timeout.Infinite);
            _Tcs.TrySetResult(true);
        }

        /// <summary>
        /// Notify that write or read has occured, reset timer ready for expected delay.
        /// </summary>
        private void Notify(ReadWriteType ReadWriteType, int NumberOfBytes)
        {
            if (ReadWriteType == ReadWriteType.Read || ReadWriteType == ReadWriteType.ReadVerify)
            {
                _PassTime = READ_BYTE_DELAY * NumberOfBytes;
            }
            else
            {
                _PassTime = WRITE_BYTE_DELAY * NumberOfBytes;
            }

            _Counter.Reset();
            _Counter.Start();
        }
    }
}
