using System;
using Xamarin.Forms;

namespace RaldeVik.Shared
{
    /// <summary>
    /// Calls the callback on the main thread every interval from Start until Stop. Stop may be
    /// called from inside the callback, and Start again afterwards.
    /// </summary>
    public class CustomTimer
    {
        private readonly TimeSpan _interval;
        private readonly Action _callback;
        /// <summary>
        /// Counts the Starts: a tick of an earlier run sees a newer number and ends.
        /// </summary>
        private int _run;
        private bool _running;

        public CustomTimer(TimeSpan interval, Action callback)
        {
            _interval = interval;
            _callback = callback;
        }

        public void Start()
        {
            int run = ++_run;
            _running = true;
            Device.StartTimer(_interval, () =>
            {
                if (run != _run || !_running)
                    return false;
                _callback();
                return run == _run && _running;
            });
        }

        public void Stop()
        {
            _running = false;
        }
    }
}
