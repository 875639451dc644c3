using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.Concurrent;

namespace Start
{
    /// <summary>
    /// Counts this process's HTTP requests that have been sent and not yet answered, and tells when
    /// the last answer came, so that game time does not run ahead of the network while frames are
    /// stepped faster than real time.
    /// </summary>
    public sealed class HttpInFlight : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private static readonly ConcurrentDictionary<object, bool> _requests = new ConcurrentDictionary<object, bool>();
        private static HttpInFlight _instance;

        public static int Count => _requests.Count;

        /// <summary>When the last answer came, in real time.</summary>
        public static DateTime LastAnswer { get; private set; }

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
            var request = value.Value?.GetType().GetProperty("Request")?.GetValue(value.Value);
            if (request == null)
            {
                return;
            }

            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                _requests[request] = true;
            }
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                _requests.TryRemove(request, out _);
                LastAnswer = DateTime.UtcNow;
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
