// Stand-in for ZenFulcrum's Embedded Browser (ZenFulcrum.EmbeddedBrowser), written from the calls in src/: the
// Browser component loads a page with a real HTTP GET (System.Net.Http, following redirects) in the background,
// and prints where it ended up, as the page a user would see. Nothing is rendered.
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true });

        /// <summary>The address last asked for.</summary>
        public string Url { get; private set; }

        /// <summary>
        /// Starts loading the page. force loads it again even when it is the address already shown.
        /// The result is printed as "name: status final-address" (or the error) from the background.
        /// </summary>
        public void LoadURL(string url, bool force)
        {
            if (!force && url == Url)
            {
                return;
            }

            Url = url;
            string label = name;
            Task.Run(async () =>
            {
                try
                {
                    using (var response = await Http.GetAsync(url).ConfigureAwait(false))
                    {
                        Uri final = response.RequestMessage?.RequestUri;
                        Console.WriteLine(label + ": " + (int)response.StatusCode + " " + (final != null ? final.ToString() : url));
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(label + ": could not load " + url + " (" + e.Message + ")");
                }
            });
        }
    }
}
