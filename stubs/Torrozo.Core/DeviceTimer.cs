// Replacement for the maker's Torrozo.Core timer: a millisecond timer; a stopped timer is idle and never timed out.
using System.Diagnostics;

namespace Torrozo.Core.Util
{
    public class DeviceTimer
    {
        private Stopwatch _watch = new Stopwatch();
        private double _timeout = 0;

        public void Start(double timeout)
        {
            _timeout = timeout;
            _watch.Restart();
        }

        public void Stop()
        {
            _watch.Reset();
        }

        public bool IsIdle()
        {
            return !_watch.IsRunning;
        }

        public bool IsTimeout()
        {
            return _watch.IsRunning && _watch.ElapsedMilliseconds >= _timeout;
        }
    }
}
