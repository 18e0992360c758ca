using System.Diagnostics;

namespace Jalvorix.Timer
{
    /// <summary>
    /// A clock in milliseconds since it was created; it does not advance while the program is stalled.
    /// </summary>
    public class StopwatchTimer
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

        public long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;
    }
}
