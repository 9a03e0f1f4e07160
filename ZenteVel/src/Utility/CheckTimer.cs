using ZenteVel.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZenteVel.Utility
{
    /// <summary>
    /// A wrapper around <see cref="System.Threading.Timer"/> used to "poll" for some condition by repeating the evaluation at some interval until a state is reached.
    /// </summary>
    public class CheckTimer
    {
        int _Timeout;
        int _CheckInterval;
        Func<bool> _Eval;
        Timer _Tmr_Check;
        TaskCompletionSource<bool> _Tcs;
        int _PassedTime;
        CancellationToken _Cancel;

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="CheckInterval">How often to evaluate the condition in ms.</param>
        /// <param name="TimeOut">How long to evaluate for before returning false in ms.</param>
        /// <param name="Eval">The function to use to evaluate.</param>
        public CheckTimer(int CheckInterval, int TimeOut, Func<bool> Eval)
        {
            _Timeout = TimeOut;
            _CheckInterval = CheckInterval;
            _Eval = Eval;
            // The timer is created stopped; Start arms it as a one-shot, so ticks never overlap
            // and each tick decides whether to re-arm.
            _Tmr_Check = new Timer(_Tmr_Check_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Starts the timer.
        /// </summary>
        /// <param name="Token">The cancellation token to use to cancel.</param>
        public Task<bool> Start(CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Information, 0, "CheckTimer>Start: Started.");

            _Cancel = Token;
            _Tcs = new TaskCompletionSource<bool>();
            // One-shot arming with a period of Infinite; the next check is scheduled only after
            // the evaluation finishes.
            _Tmr_Check.Change(_CheckInterval, Timeout.Infinite);
            return _Tcs.Task;
        }

        private void _Tmr_Check_Elapsed(object stateInfo)
        {
            bool? IsDone = null;

            // Guards against a tick arriving after a result has already been set.
            if(_Tcs.Task.Status == TaskStatus.RanToCompletion)
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "CheckTimer>_Tmr_Check_Elapsed: Already finished. Exiting.");
                return;
            }

            //Exit if we were cancelled.
            if (_Cancel.IsCancellationRequested)
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "CheckTimer>_Tmr_Check_Elapsed: Cancelled.");
                _Tcs.TrySetCanceled();
                return;                     
            }

            //_Eval might never go true, so we need to account for that like (laser off because a window failed).
            if(_Eval.Invoke())
            {
                IsDone = true;              //No need to wait for timeout, we can just return.
            }
            else
            {
                //We did not find Eval() to be true, so re-setup our timer unless we've exceeded how long we should be evaluating.
                _PassedTime = _PassedTime + _CheckInterval;
                if (_PassedTime >= _Timeout)
                {
                    IsDone = false;     //We went to timeout without ever seeing eval true.
                    Log.Logger.LogEvent(LogEventType.Information, 0, "CheckTimer>_Tmr_Check_Elapsed: Timed out. Exit and return false.");
                }
                else
                {
                    _Tmr_Check.Change(_CheckInterval, Timeout.Infinite);
                    Log.Logger.LogEvent(LogEventType.Information, 0, "CheckTimer>_Tmr_Check_Elapsed: Eval is still false. Reenable timer.");
                }
            }

            if(IsDone != null)
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "CheckTimer>_Tmr_Check_Elapsed: Exit and return true.");
                // Disposing means the instance cannot be started again once it has finished.
                _Tmr_Check.Dispose();
                _Tcs.TrySetResult(IsDone.Value);
            }
        }
    }
}
