/*
 * Sends one BaseRequest as an asynchronous POST and hands the reply back as text lines. Post
 * builds the HttpWebRequest and starts the request stream. PostRequestCallback writes the
 * serialized message and starts the response. PostResponseCallback reads the reply. Results and
 * failures are passed through the captured SynchronizationContext to OnResponseReceived or
 * OnRaiseException, which raise ResponseReceived or PostFailed on the caller's context. Along the
 * way the page URI and the serialized body are stored on the shared CommunicationManager.Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// a communication manager encapsulating the sending and receiveing of a given request
    /// </summary>
    public class HttpConnectionWorker
    {
        // type of WPF event dispatcher
        protected SynchronizationContext syncContext;
        /// <summary>
        /// Copied onto the request in Post, so a change takes effect only for later posts.
        /// </summary>
        public String ContentType { get; set; }
        /// <summary>
        /// a given request that is to be posted
        /// </summary>
        public BaseRequest Message { get; internal set; }
        /// <summary>
        /// event handler - fires when an appropriate response is returned and can be processed by the client
        /// </summary>
        public event EventHandler<ResponseEventArgs> ResponseReceived;
        /// <summary>
        /// event handler - fires when an exception is encountered by the communication layer 
        /// </summary>
        public event EventHandler<ExceptionEventArgs> PostFailed;

        /// <summary>
        /// The callbacks take the request from the async state rather than from this field.
        /// </summary>
        protected HttpWebRequest request;

        /// <summary>
        /// Message may be left null here, but Post then throws until it is set.
        /// </summary>
        public HttpConnectionWorker(BaseRequest message = null)
        {
            Message = message;
            ContentType = "application/x-www-form-urlencoded";
        }

        public void Post()
        {
            if (Message != null)
            {
                // The callbacks call syncContext.Post unconditionally, so Post must be called from
                // a thread that has a SynchronizationContext, such as a UI thread.
                syncContext = SynchronizationContext.Current;
                CommunicationManager.Instance.PageUri = Message.PageUri;
                request = (HttpWebRequest)WebRequest.Create(Message.GetFullUri());
                request.Method = "POST";
                request.ContentType = ContentType;
                request.CookieContainer = Message.Cookies;
                // This is a process-wide setting that limits every later web request in the
                // process to TLS 1.1 or 1.2, not just this one.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                
                request.KeepAlive = false; // to avoid connection limits
                // Sends the body along with the headers instead of waiting for an interim 100
                // reply.
                request.ServicePoint.Expect100Continue = false;
                request.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
                // The value is in milliseconds.
                request.Timeout = 5000; 

                // The request travels as async state so that the callback can end the same
                // operation.
                request.BeginGetRequestStream(new AsyncCallback(PostRequestCallback), request);
            }
            else
            {
                // Thrown synchronously on the caller's thread; PostFailed is not raised.
                throw new InvalidOperationException(LegacyErrors.UnspecifiedMessage);
            }
        }

        private void PostRequestCallback(IAsyncResult ar)
        {
            var webRequest = ar.AsyncState as HttpWebRequest;

            if (webRequest != null)
            {
                try
                {
                    // Disposing the writer closes the request stream, which has to happen before
                    // BeginGetResponse is called.
                    using (var stream = new StreamWriter(webRequest.EndGetRequestStream(ar)))
                    {
                        CommunicationManager.Instance.Parameters = Message.Serialize();
                        stream.Write(CommunicationManager.Instance.Parameters);
                    }
                    webRequest.BeginGetResponse(new AsyncCallback(PostResponseCallback), webRequest);
                }
                catch (Exception ex)
                {
                    // Failures while writing the body are logged and reported through PostFailed.
                    Logger.Instance.Log("Hiba: " + ex.Message);
                    // No response is requested after a write failure, so PostFailed is the only
                    // event for this post.
                    syncContext.Post(new SendOrPostCallback(OnRaiseException), new Exception(String.Format(LegacyErrors.GenericLegacyCommunicationException, ex.Message), ex));
                }
            }
        }

        private void PostResponseCallback(IAsyncResult asyncResult)
        {
            try
            {
                var webRequest = asyncResult.AsyncState as HttpWebRequest;

                if (webRequest.HaveResponse)
                {
                    // HTTP error statuses make EndGetResponse throw a WebException, which the
                    // catch below turns into PostFailed.
                    var webResponse = webRequest.EndGetResponse(asyncResult) as HttpWebResponse;
                    var response = webResponse.GetResponseStream();
                    var lines = new List<String>();
                    using (var sr = new StreamReader(response))
                    {
                        String line;
                        // ReadLine strips the line endings, so an empty body yields an empty
                        // array.
                        while ((line = sr.ReadLine()) != null)
                        {
                            lines.Add(line);
                        }
                    }
                    // The array travels as the state object and is cast back in
                    // OnResponseReceived.
                    syncContext.Post(new SendOrPostCallback(OnResponseReceived), lines.ToArray());
                }
                else
                {
                    syncContext.Post(new SendOrPostCallback(OnRaiseException), new System.TimeoutException(String.Format(LegacyErrors.GenericLegacyCommunicationException, LegacyErrors.ServerTimedOut), null));
                }
            }
            catch (Exception ex)
            {
                syncContext.Post(new SendOrPostCallback(OnRaiseException), new Exception(String.Format(LegacyErrors.GenericLegacyCommunicationException, ex.Message), ex));
            }
        }

        private void OnRaiseException(object exception)
        {
            var ex = exception as Exception;

            if (PostFailed != null)
            {
                // Handlers get the wrapped exception, whose inner exception is the original where
                // one exists, together with the message that failed.
                PostFailed(this, new ExceptionEventArgs(ex, Message));
            }
        }

        private void OnResponseReceived(object response)
        {
            var responseArray = response as String[];

            if (ResponseReceived != null)
            {
                ResponseReceived(this, new ResponseEventArgs(responseArray));
            }
        }

    }

}
