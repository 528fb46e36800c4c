/*
 * Static timeout clock, so all of its callers share one clock. While it runs, a
 * System.Threading.Timer ticks every PeriodTime ms and calls each TimeOutCall subscriber. A
 * subscriber asks CheckTimeOut whether the current request has passed _timeout, and GetElapsedTime
 * how long it has been since the first start. Init must run before start, Pause or Dispose,
 * because those use the timer it creates.
 */
using System;
using System.Threading;

namespace Galrinia.Utilities
{
    public class WebTimeOut
    {
        
        public static bool HasTimeOut = false;

        public static int PeriodTime = 1000;
        private static DateTime _firstStartTime = DateTime.MinValue;
        /// <summary>
        /// Limit of 10 s until Init or SetTimeOut replaces it.
        /// </summary>
        public static TimeSpan _timeout = new TimeSpan(0, 0, 10);
        private static TimeoutCaller _timeOutCall;
        static DateTime _startTime;
        static System.Threading.Timer _TimeOutTimer;
        public static event TimeoutCaller TimeOutCall
        {
            add { _timeOutCall = (TimeoutCaller)Delegate.Combine(_timeOutCall, value); }
            remove { _timeOutCall = (TimeoutCaller)Delegate.Remove(_timeOutCall, value); }
        }
        public static void Init(int periodTime, int outTime)
        {
            PeriodTime = periodTime;
            _timeout = System.TimeSpan.FromSeconds(outTime);
            // A due time of -1 creates the timer stopped; start later fires a first tick at once.
            _TimeOutTimer = new System.Threading.Timer(TimerFunction, null,-1, PeriodTime);
        }
        public static void start()
        {
            // Each start resets the per-request clock, and the first start after ResetProperties
            // also fixes the start of the session.
            HasTimeOut = false;
            _startTime = DateTime.Now;
            if (_firstStartTime == DateTime.MinValue)
            {
                _firstStartTime = _startTime;
            }
            _TimeOutTimer.Change(0, PeriodTime);
        }
        public static void Pause()
        {
           
            // A due time of -1 stops the ticks; the period has no effect until the next start.
            _TimeOutTimer.Change(-1, PeriodTime);
        }

        public static void Dispose()
        {
            Pause();
           
            _TimeOutTimer.Dispose();
        }
        public static Boolean CheckTimeOut()
        {
            // Sets HasTimeOut as a side effect, so the completion handler can tell a timeout
            // cancel from other failures; only start clears it.
            if ((DateTime.Now - _startTime).TotalSeconds >= _timeout.TotalSeconds)
            {
                HasTimeOut = true;
                return true;
            }
            return false;
        }
        public static double GetElapsedTime()
        {
            // Before any start, _firstStartTime is DateTime.MinValue, so the result is very large.
            return (DateTime.Now - _firstStartTime).TotalSeconds;
        }
        public static void ResetProperties()
        {
            _firstStartTime = DateTime.MinValue;
        }

        private static void TimerFunction(Object obj)
        {
            // A tick that comes while no handler is subscribed (a page that has left) calls no one.
            TimeoutCaller call = _timeOutCall;
            if (call != null)
            {
                call(obj);
            }
        }
    }
}
