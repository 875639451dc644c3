// Stand-in for CI.HttpClient (namespace CI.HttpClient), written from the calls in src/: requests are handed on to
// System.Net.Http in the background, and the response callback runs on the main thread (through the Dispatcher
// stand-in), as the library delivers it.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace CI.HttpClient
{
    public enum HttpCompletionOption
    {
        AllResponseContent
    }

    /// <summary>Upload progress; this stand-in never reports it.</summary>
    public class UploadStatusMessage
    {
    }

    public class StringContent
    {
        internal readonly string Content;
        internal readonly Encoding Encoding;
        internal readonly string MediaType;

        public StringContent(string content, Encoding encoding, string mediaType)
        {
            Content = content;
            Encoding = encoding;
            MediaType = mediaType;
        }
    }

    public class HttpResponseMessage
    {
        private readonly byte[] _body;
        private readonly Encoding _encoding;

        internal HttpResponseMessage(int statusCode, byte[] body, Encoding encoding)
        {
            StatusCode = statusCode;
            _body = body ?? new byte[0];
            _encoding = encoding ?? Encoding.UTF8;
        }

        /// <summary>The HTTP status, 0 when no answer came (connection failed).</summary>
        internal int StatusCode { get; }

        public bool IsSuccessStatusCode => StatusCode >= 200 && StatusCode <= 299;

        public string ReadAsString()
        {
            return _encoding.GetString(_body);
        }
    }

    public class HttpClient
    {
        private static readonly System.Net.Http.HttpClient Http = new System.Net.Http.HttpClient();

        /// <summary>Headers sent with every request of this client.</summary>
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        /// <summary>
        /// This stub ignores completionOption and uploadStatusCallback, so the response always
        /// arrives whole in one callback and no upload progress is reported, whereas the library
        /// calls uploadStatusCallback as the upload proceeds.
        /// </summary>
        public void Post(Uri uri, StringContent content, HttpCompletionOption completionOption, Action<HttpResponseMessage> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null)
        {
            Send(HttpMethod.Post, uri, content, responseCallback);
        }

        public void Patch(Uri uri, StringContent content, HttpCompletionOption completionOption, Action<HttpResponseMessage> responseCallback, Action<UploadStatusMessage> uploadStatusCallback = null)
        {
            Send(HttpMethod.Patch, uri, content, responseCallback);
        }

        private void Send(HttpMethod method, Uri uri, StringContent content, Action<HttpResponseMessage> responseCallback)
        {
            var request = new HttpRequestMessage(method, uri);
            foreach (var header in Headers)
            {
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            if (content != null)
            {
                request.Content = new System.Net.Http.StringContent(content.Content, content.Encoding ?? Encoding.UTF8, content.MediaType);
            }

            Task.Run(async () =>
            {
                HttpResponseMessage response;
                try
                {
                    using (var answer = await Http.SendAsync(request).ConfigureAwait(false))
                    {
                        byte[] body = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        response = new HttpResponseMessage((int)answer.StatusCode, body, Encoding.UTF8);
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("HttpClient: " + method + " " + uri + " failed: " + e.Message);
                    response = new HttpResponseMessage(0, null, null);
                }

                if (responseCallback != null)
                {
                    Battlehub.Dispatcher.Dispatcher.Current.BeginInvoke(() => responseCallback(response));
                }
            });
        }
    }
}
