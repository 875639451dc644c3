using System;
using System.Diagnostics.Tracing;
using System.Threading;

namespace Start
{
    /// <summary>
    /// Counts this process's HTTP requests that have been sent and not yet answered, and tells when
    /// the last answer came, so that game time does not run ahead of the network while frames are
    /// stepped faster than real time. A request counts from the call that makes it (HttpClient's
    /// own RequestStart event), also while it waits for a connection, until it ends.
    /// </summary>
    public sealed class HttpInFlight : EventListener
    {
        private static int _count;
        private static HttpInFlight _instance;

        public static int Count => _count;

        /// <summary>When the last answer came, in real time.</summary>
        public static DateTime LastAnswer { get; private set; }

        public static void Watch()
        {
            _instance ??= new HttpInFlight();
        }

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
            {
                EnableEvents(source, EventLevel.Informational);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
            {
                Interlocked.Increment(ref _count);
            }
            else if (e.EventName == "RequestStop")
            {
                Interlocked.Decrement(ref _count);
                LastAnswer = DateTime.UtcNow;
            }
        }
    }
}
