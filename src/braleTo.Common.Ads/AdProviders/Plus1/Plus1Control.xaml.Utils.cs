/*
 * Fetches a URL as one string for the Plus1 ad control and reports the outcome through a single
 * callback. The callback gets either text with a null exception or null text with an exception.
 * The request is sent asynchronously and the result arrives on the response thread. Cookies kept
 * in the shared static Cookies list go out with every request, and the first response that carries
 * cookies fills that list.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace braleTo.Common.Ads.AdProviders.Plus1
{
    public partial class Plus1Control
    {
        /// <summary>
        /// Returns at once. The callback runs later from the response callback, or synchronously
        /// from the outer catch if building or starting the request throws.
        /// </summary>
        public static void GetStringFromUrl(Uri uri, Grid gridPlaceHolder, Action<string, Exception> callback)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                // Kept in a shared static so OnUnloaded can abort the request started last by any
                // instance.
                _lastRequest = request;
                request.CookieContainer = new CookieContainer();
                request.UserAgent = UserAgent;

                // Cookies saved from an earlier response are attached under the ad host, so later
                // requests continue the same server session.
                if (Cookies.Any())
                {
                    foreach (var cookie in Cookies)
                    {
                        request.CookieContainer.Add(new Uri("http://ro.plus1.wapstart.ru"), cookie);
                    }
                }

                request.Headers["User-Agent"] = UserAgent;
                request.Headers["Host"] = "ro.plus1.wapstart.ru";
                // Screen size is sent as width and height, for example "480x800". It reads
                // Application.Current on the calling thread, so this method must start on the UI
                // thread.
                request.Headers["x-display-metrics"] = string.Format("{0}x{1}", Application.Current.Host.Content.ActualWidth, Application.Current.Host.Content.ActualHeight);

                // The request is passed as state, and the completion lambda reads it back from
                // AsyncState.
                request.BeginGetResponse(r =>
                                         {
                                             try
                                             {
                                                 var reqs = (HttpWebRequest)r.AsyncState;
                                                 using var res = (HttpWebResponse)reqs.EndGetResponse(r);
                                                 if (res.StatusCode == HttpStatusCode.OK)
                                                 {
                                                     // Cookies are captured only while the list is empty,
                                                     // so the first cookie-bearing OK response fixes the
                                                     // session for all later requests.
                                                     if (!Cookies.Any() && res.Cookies != null && res.Cookies.Count > 0)
                                                     {
                                                         foreach (Cookie cookie in res.Cookies)
                                                         {
                                                             Cookies.Add(cookie);
                                                         }
                                                     }

                                                     using (var streamReader = new StreamReader(res.GetResponseStream()))
                                                     {
                                                         // The whole body is read into one string before the
                                                         // callback is invoked.
                                                         var resultString = streamReader.ReadToEnd();
                                                         callback(resultString, null);
                                                     }
                                                 }
                                                 else
                                                 {
                                                     // Any status other than 200 OK is reported as an
                                                     // exception with null text.
                                                     callback(null, new Exception("Not 200"));
                                                 }
                                             }
                                             catch (Exception exception)
                                             {
                                                 // Failures from EndGetResponse land here, including
                                                 // network errors and the cancellation caused by
                                                 // Abort in OnUnloaded.
                                                 if (callback != null)
                                                 {
                                                     callback(null, exception);
                                                 }
                                             }
                                         },
                                         request);
            }
            catch (Exception exception)
            {
                if (callback != null)
                {
                    callback(null, exception);
                }
            }
        }
    }
}
