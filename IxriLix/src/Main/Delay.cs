using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IxriLix.Main
{
    class Delay
    {
        /// <summary>
        /// Keeps pending delays referenced until they finish or are cancelled. Access to this
        /// static list is locked on the list itself.
        /// </summary>
        static List<Delay> _CurrentDelays = new List<Delay>();
        Timer _Timer;
        int _Delay;
        TaskCompletionSource<Boolean> _Tcs;

        internal static Task<Boolean> Start(int DelayMs)
        {
            Delay newDelay = new Delay(DelayMs);
            lock (_CurrentDelays) _CurrentDelays.Add(newDelay);
            return newDelay.Start() ;
        }
        public Delay(int Delay)
        {
            _Timer = new Timer(DelayFinished, null, Timeout.Infinite, Timeout.Infinite);
            _Delay = Delay;
        }

        public Task<Boolean> Start()
        {
            _Tcs = new TaskCompletionSource<Boolean>();
            _Timer.Change(_Delay, Timeout.Infinite);
            return _Tcs.Task;
        }

        /// <summary>
        /// Cancels delay.
        /// </summary>
        public void Cancel()
        { 
            _Timer.Change(Timeout.Infinite, Timeout.Infinite);
            lock (_CurrentDelays) _CurrentDelays.Remove(this);
            // _Tcs is never reset to null, so this check only skips a delay that was never
            // started. TrySetResult does nothing on a task that is already completed.
            if (_Tcs != null)  //Task is still not completed.
            {
                _Tcs.TrySetResult(false); //Return false to indicate no delay was successful.
            }
              lock (_CurrentDelays) _CurrentDelays.Remove(this);
        }

        //Completes task after delay is finished.
        private void DelayFinished(object state)
        {
            _Timer.Change(Timeout.Infinite, Timeout.Infinite);
            // The task may already be complete, for example after a cancel that
            // raced with the timer.
            _Tcs.TrySetResult(true);
            lock (_CurrentDelays) _CurrentDelays.Remove(this);

        }
    }
}
