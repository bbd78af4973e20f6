/*
 * Performs a blocking HTTP GET that returns the response body as a string. It starts an
 * asynchronous request, then waits on an event that the callback sets, with the wait bounded by
 * RequestTimeout.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Cyroto.Geocoder
{
    public class SimpleHttpClient
    {
        static TimeSpan DefaultRequestTimeout = TimeSpan.FromSeconds(15);

        public TimeSpan RequestTimeout { get; set; }

        public string Get(string requestUrl)
        {
            var request = (HttpWebRequest)WebRequest.Create(requestUrl);
            request.Method = "GET";
            request.Accept = "application/json";

            // An unset (zero) timeout is replaced by 15 seconds and stored, so later calls on the
            // same instance reuse it.
            if (RequestTimeout == default(TimeSpan))
            {
                RequestTimeout = DefaultRequestTimeout;
            }

            //Retrieving response:
            AutoResetEvent asyncOpsAreDone = new AutoResetEvent(false);
            string result = "";
            Exception error = null;

            request.BeginGetResponse(t => 
                {
                    try
                    {
                        using (var response = request.EndGetResponse(t))
                        using (var stream = response.GetResponseStream())
                        {
                            var read = new StreamReader(stream);
                            result = read.ReadToEnd();
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions whose message mentions 404, 401, 500, 501 or 502 are not
                        // recorded, so Get then returns the empty string instead of throwing.
                        if (!e.Message.Contains("404") && !e.Message.Contains("401") && !e.Message.Contains("500") && !e.Message.Contains("501") && !e.Message.Contains("502"))
                        {
                            error = e;                            
                        }
                    }
                    finally
                    {
                        // The event is set in finally so the waiting thread wakes whether reading
                        // succeeded or failed.
                        asyncOpsAreDone.Set();
                    }
                }, null);

            //Waiting until signaled by event
            if(!asyncOpsAreDone.WaitOne(RequestTimeout))
            {
                // On timeout the pending request is aborted before the TimeoutException is thrown.
                request.Abort();
                throw new TimeoutException("Geocoding API timed out");                   
            }

            if(error != null)
            {
                // Other failures are rethrown wrapped in a plain Exception that carries the
                // original as InnerException.
                throw new Exception(error.Message, error);
            }

            return result;
        }
    }
}
