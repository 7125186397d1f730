using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// a communication layer, worker class specific to be used with a streaming interface of a web server
    /// </summary>
    public class HttpStreamConnectionWorker
    {
        /// <summary>
        /// obejct type to capture the calling thread context, because of the new thread created for reading the data streams
        /// coming in as binary data. WPF Style thread, basically 
        /// </summary>
        protected SynchronizationContext syncContext;
        /// <summary>
        /// default objects for performing requests and reading up the respective responses
        /// </summary>
        protected HttpWebRequest request;
        /// <summary>
        /// current location, used for setting the resources subjected to the communication
        /// </summary>
        protected int position;
        
        /// <summary>
        /// Read buffer in bytes; one Read returns at most this many.
        /// </summary>
        public const int PACKETSIZE_READBUFFER = 8192; // default packet size

        public String ContentType { get; set; }
        public Boolean IsStreamingEnabled { get; private set; }
        public StreamMessage Message { get; internal set; }

        /// <summary>
        /// event handler to determine the receipt of a single information flow package
        /// </summary>
        public event EventHandler<StreamResponseChunkEventArgs> ResponseBlockReceived;
        /// <summary>
        /// event handler to gather all the exceptions that occur at a certain point of communication
        /// </summary>
        public event EventHandler<ExceptionEventArgs> PostFailed;

        public HttpStreamConnectionWorker(StreamMessage message = null)
        {
            Message = message;
            ContentType = "application/x-www-form-urlencoded";
        }

        // timeout before stop listening
        protected int communicationWaitingThreshold = 5;

        /// <summary>
        /// opens the actual chunked transition on the given pipe
        /// <seealso cref="StreamMessage"/>
        /// </summary>
        public void OpenStream()
        {
            if (Message != null)
            {
                // Set before the request starts so the read loop runs; CloseStream clears it to
                // stop the loop after the current Read returns.
                IsStreamingEnabled = true;
                // Must be called from the thread that should receive the chunk and failure events.
                syncContext = SynchronizationContext.Current;

                request = (HttpWebRequest)WebRequest.Create(Message.GetFullUri());
                request.Method = "POST";
                request.ContentType = ContentType;
                request.CookieContainer = Message.Cookies;
                request.KeepAlive = true;

                request.BeginGetRequestStream(new AsyncCallback(PostRequestCallback), request);
            }
            else
            {
                // Unlike HttpConnectionWorker, a missing message is reported through PostFailed
                // and not thrown; this runs synchronously on the caller's thread.
                OnRaiseException(new InvalidOperationException(LegacyErrors.UnspecifiedMessage));
            }
        }

        /// <summary>
        /// The response is requested even when the body write did not happen; if the state was not
        /// a request, the call below would fail.
        /// </summary>
        private void PostRequestCallback(IAsyncResult ar)
        {
            var request = ar.AsyncState as HttpWebRequest;

            if (request != null)
            {
                try
                {
                    using (var stream = new StreamWriter(request.EndGetRequestStream(ar)))
                    {
                        stream.Write(Message.Serialize());
                    }
                }
                catch (Exception ex)
                {
                    IsStreamingEnabled = false;
                    syncContext.Post(new SendOrPostCallback(OnRaiseException), new Exception(String.Format(LegacyErrors.StreamingError, ex.Message), ex));
                    return;
                }
            }

            request.BeginGetResponse(new AsyncCallback(result =>
            {
                HttpWebResponse response = null;
                Stream receiveStream = null;
                try
                {
                    response = (HttpWebResponse)request.EndGetResponse(result);
                    receiveStream = response.GetResponseStream();
                    var bytes = new byte[PACKETSIZE_READBUFFER];
                    Int32 currentReadBytes = 0;
                    var retry = 0;

                    while (IsStreamingEnabled)
                    {
                        // Read blocks until data arrives or the stream ends; a return of 0
                        // normally means the server closed the stream, and this loop then retries
                        // it up to the threshold.
                        currentReadBytes = receiveStream.Read(bytes, 0, PACKETSIZE_READBUFFER);
                        if (currentReadBytes > 0)
                        {
                            // Any received data resets the empty-read counter, so only consecutive
                            // empty reads count toward the timeout.
                            retry = 0;
                            // convert data from bytes into a readable string format to decode and deserialize
                            var currentString = System.Text.Encoding.UTF8.GetString(bytes, 0, currentReadBytes);
                            syncContext.Post(new SendOrPostCallback(OnResponseBlockReceived), currentString);
                            // Running total of bytes received over the lifetime of this worker; it
                            // is not reset between streams.
                            position += currentReadBytes;
                        }
                        else
                        {
                            retry++;
                            if (retry > communicationWaitingThreshold)
                            {
                                // retry - 1 equals the threshold, so with the default the message
                                // reports 5.
                                throw new Exception(String.Format(LegacyErrors.StreamingTimeoutError, retry - 1));
                            }
                            else
                            {
                                Thread.Sleep(1000); // wait 1 second until retrying
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    UpdatePosition();
                    syncContext.Post(new SendOrPostCallback(OnRaiseException), new Exception(String.Format(LegacyErrors.StreamingError, ex.Message), ex));
                }
                finally
                {
                    // check whether streaming is set terminated
                    if (IsStreamingEnabled)
                    {
                        // The flag is cleared on every exit path, so IsStreamingEnabled is false
                        // once the reader has stopped for any reason.
                        IsStreamingEnabled = false;
                    }

                    // Abort closes the connection even when the loop ended normally, so a stream
                    // cannot be resumed; OpenStream has to be called again.
                    request.Abort(); // terminate transmit, shutdown receive
                    if (response != null)
                    {
                        response.Close();
                    }
                }
            }), null);
        }

        /// <summary>
        /// function to handle closing up the streaming capabilities of a given transaction
        /// </summary>
        public void CloseStream()
        {
            // Only stops the loop between reads; a Read that is blocked returns first, so the stop
            // is not immediate.
            IsStreamingEnabled = false;
            UpdatePosition();
        }

        private void UpdatePosition()
        {
        }

        private void OnRaiseException(object exception)
        {
            var ex = exception as Exception;

            if (PostFailed != null)
            {
                PostFailed(this, new ExceptionEventArgs(ex, Message));
            }
        }

        private void OnResponseBlockReceived(object response)
        {
            if (ResponseBlockReceived != null)
            {
                // A null payload gives a chunk of null.
                ResponseBlockReceived(this, new StreamResponseChunkEventArgs(response as String));
            }
        }

    }

}
