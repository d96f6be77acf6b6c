using System.Diagnostics;

namespace CommonUtils
{
    /// <summary>
    /// Stopwatch that starts from zero and can be paused; paused time is not counted.
    /// </summary>
    public class StopwatchEx : Stopwatch
    {
        public new void Start()
        {
            Restart();
        }

        public void Pause()
        {
            base.Stop();
        }

        public void Resume()
        {
            base.Start();
        }
    }
}
