using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace EscalationBrowser
{
    /// <summary>
    /// A DispatcherTimer that awaits TickTask on each tick. When IsReentrant is false, a tick that
    /// comes while the previous TickTask is still running is skipped. A TickTask that fails ends
    /// that tick only; the timer goes on.
    /// </summary>
    public class SmartDispatcherTimer : DispatcherTimer
    {
        private bool running;

        public bool IsReentrant { get; set; }
        public Func<Task> TickTask { get; set; }

        public SmartDispatcherTimer()
        {
            Tick += async (sender, e) =>
            {
                if (running && !IsReentrant)
                    return;
                running = true;
                try
                {
                    await TickTask();
                }
                catch (Exception) { }
                finally
                {
                    running = false;
                }
            };
        }
    }
}
