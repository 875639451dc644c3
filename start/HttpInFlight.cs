using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Start
{
    /// <summary>
    /// Counts this process's HTTP requests that have been sent and not yet answered, so that game
    /// time does not run ahead of the network while frames are stepped faster than real time.
    /// </summary>
    public sealed class HttpInFlight : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private static int _count;
        private static HttpInFlight _instance;

        public static int Count => _count;

        public static void Watch()
        {
            if (_instance == null)
            {
                _instance = new HttpInFlight();
                DiagnosticListener.AllListeners.Subscribe(_instance);
            }
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this);
            }
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref _count);
            }
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref _count);
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
