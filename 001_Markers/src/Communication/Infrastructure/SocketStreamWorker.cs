using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure
{
    /// <summary>
    /// a socket based worker class for the streaming communication channel
    /// </summary>
    public class SocketStreamWorker : IDisposable
    {
        /// <summary>
        /// Shows which side caused a connection state change in ConnectionChanged.
        /// </summary>
        public enum CommunicationActor 
        {
            Unknown,
            Client,
            Server
        }

        #region Properties

        public DnsEndPoint Host { get; private set; }
        /// <summary>
        /// True from a successful connect until Dispose; ConnectionChanged reports this value as
        /// its state.
        /// </summary>
        public Boolean IsStreaming { get; private set; }
        public Int32 Port { get; private set; }
        // the standard size of a data unit is 8k (default)
        public Int32 BufferSize { get; set; }

        public Encoding Encoding { get; private set; }

        // check for multi packets    
        private Boolean isPacketOpened;

        // set while the response header is being skipped
        private Boolean isHeaderPending;

        // set when the connection is closed by the client
        public Boolean isTerminated;

        /// <summary>
        /// the request that holds the parameters and the 
        /// targeted paramterisation within underlying business context
        /// <seealso cref="StreamMessage"/>
        /// </summary>
        public StreamMessage Request { get; internal set; }
        #endregion

        // Event handlers delegates to dispatch incoming messages and processes
        public delegate void DelegateResponseReceived(object sender, StreamResponseChunkEventArgs e);
        public event DelegateResponseReceived ResponseBlockReceived;
        public delegate void DelegateConnectionChanged(object sender, CommunicationActor e, Boolean state, Exception ex);
        public event DelegateConnectionChanged ConnectionChanged;

        // connection initialization
        #region Net.Sockets

        // this round of strings/itemarry is meant to store any complete data objects and to stuff the pipe with them
        protected String receivedDataFragment = String.Empty;

        // communication constraint to determine the wait for a reply
        protected int communicationWaitingThreshold = 5;

        // underlying .Net class to support the communication layer implementation
        private SocketAsyncEventArgs socketEventArg = new SocketAsyncEventArgs();

        #endregion

        public SocketStreamWorker()
        {
            InitializeDefaults();
        }

        private void InitializeDefaults()
        {
            // initialize variables
            this.BufferSize = 8192;
            // The singleton's server encoding is read once here; changes made later do not affect
            // this worker.
            Encoding = CommunicationManager.Instance.ServerEncoding;
            if (Encoding == null)
            {
                Encoding = System.Text.Encoding.UTF8; // use default encoding
            }
        }

        /// <summary>
        /// A new SocketAsyncEventArgs is created without detaching or disposing the previous one,
        /// so every Connect starts from fresh state.
        /// </summary>
        private void ResetInternalValues()
        {
            // constraints used by socket data sending and receiving
            isPacketOpened = false;
            isHeaderPending = false;
            receivedDataFragment = String.Empty;
            socketEventArg = new SocketAsyncEventArgs();
            isTerminated = false;
        }

        private void OnResponseBlockReceived(String response)
        {
            if (ResponseBlockReceived != null)
            {
                ResponseBlockReceived(this, new StreamResponseChunkEventArgs(response));
            }
        }

        /// <summary>
        /// delegate to track and dispatch codeflow more efficiently
        /// </summary>
        /// <param name="responsible">the side responsible for the state transition</param>
        /// <param name="ex">the exception that caused the state transition, if any</param>
        private void OnConnectionChanged(CommunicationActor responsible, Exception ex = null)
        {
            if (ConnectionChanged != null)
            {
                ConnectionChanged(this, responsible, IsStreaming, ex);
            }
        }

        /// <summary>
        /// The validation checks report through ConnectionChanged and return without connecting.
        /// </summary>
        public void Connect(string serverUri, StreamMessage request, int port = 80)
        {
            if (this.IsStreaming)
            {
                OnConnectionChanged(CommunicationActor.Client, new Exception(LegacyErrors.StreamingAlreadyRunning));
                return;
            }

            if (String.IsNullOrEmpty(serverUri))
            {
                OnConnectionChanged(CommunicationActor.Client, new Exception(LegacyErrors.InvalidUri));
                return;
            }
            
            if (request == null)
            {
                OnConnectionChanged(CommunicationActor.Client, new Exception(LegacyErrors.UnspecifiedMessage));
                return;
            }

            ResetInternalValues();
            this.Port = port;
            this.Request = request;
            Host = new DnsEndPoint(serverUri, port);
            // IPv4 only; a host that resolves only to IPv6 cannot be reached.
            var connectSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // A handler is attached to the new event args on each Connect; one instance serves
            // connect, send and receive in turn.
            socketEventArg.Completed += SocketEventArg_Completed;
            socketEventArg.RemoteEndPoint = this.Host;
            socketEventArg.UserToken = connectSocket;
            
            connectSocket.ConnectAsync(socketEventArg);

        }

        /// <summary>
        /// isTerminated is set before Dispose so the completions that fail from the socket closing
        /// are not reported as server errors.
        /// </summary>
        public void Disconnect()
        {
            isTerminated = true;
            Dispose();

            // Fires after Dispose, so IsStreaming is already false for handlers.
            OnConnectionChanged(CommunicationActor.Client);
        }

        private void SocketEventArg_Completed(object sender, SocketAsyncEventArgs e)
        {

            switch (e.LastOperation)
            {
                // All three operations share one SocketAsyncEventArgs, and LastOperation decides
                // the next step: connect, then send, then receive repeatedly.
                case SocketAsyncOperation.Connect:
                    RequestStreaming(e);
                    break;
                case SocketAsyncOperation.Receive:
                    ProcessReceive(e);
                    break;
                case SocketAsyncOperation.Send:
                    ProcessSend(e);
                    break;
                default:
                    if (!isTerminated)
                    {
                        OnConnectionChanged(CommunicationActor.Server, new Exception(String.Format(LegacyErrors.StreamingOperationError, e.LastOperation)));
                    }
                    break;
            }
        }

        protected void RequestStreaming(SocketAsyncEventArgs e)
        {
            // check for socket connect error
            if (e.SocketError == SocketError.Success)
            {
                // Streaming is marked as started as soon as the TCP connect succeeds, before the
                // request is sent.
                IsStreaming = true;
                OnConnectionChanged(CommunicationActor.Client);
              
                // send request    
                // default formatting to "MessageType\tParameter1\tParameter2\t...\r\n"
                

                // direct stream data with one packet to.. this is protocol-dependant, of course
                // choose a strictly stream-use service directed dedicated server instance, 
                // and filter packets based upon protocol 
                // add header for protocol
                String stringToSend = Request.Serialize();

                // build message              
                String streamRequestMessage = String.Empty;

                // <1> not required, but in future versions other streaming message requests could be chained serially, which would require the given cookies sent back with the session header retrieved from server
                foreach (Cookie cookie in Request.Cookies.GetCookies(new Uri(Request.GetFullUri())))
                {
                    // Cookies are joined as "a=1; b=2; " and the trailing separator is cut below;
                    // with no cookies the string stays empty.
                    streamRequestMessage += cookie.ToString() + "; ";
                }//end_for
                // remove last "; "
                if (streamRequestMessage.Length >= 2)
                {
                    streamRequestMessage = streamRequestMessage.Remove(streamRequestMessage.Length - 2, 2);
                }

                // <2> the communcation header, resembling HTTP POST, but conventional vendor adjustments are in place
                streamRequestMessage = String.Format(LegacyConstants.StreamerRawHttpRequestMask, 
                    Request.GetFullUri(), 
                    Host.Host, 
                    streamRequestMessage,
                    Encoding.GetByteCount(stringToSend), 
                    stringToSend);

                // <4> use the computed bytes right away and fire an asynchronous instruction to transmit them over the socket
                Byte[] streamRequestBytes = Encoding.GetBytes(streamRequestMessage);
                // The send buffer is reused by the following ReceiveAsync, so receive capacity
                // equals the request length and not BufferSize.
                e.SetBuffer(streamRequestBytes, 0, streamRequestBytes.Length);

                // the connected socket
                Socket connectedSocket = e.UserToken as Socket;

                // Cleared before sending so no leftover fragment from an earlier connection is
                // joined onto the first packet.
                receivedDataFragment = String.Empty;
                
                // send
                if (!connectedSocket.SendAsync(e))
                {
                    ProcessSend(e);
                }
            }
            else if (!isTerminated) 
            {
                OnConnectionChanged(CommunicationActor.Server, new SocketException((int)e.SocketError)); 
            }
        }

        protected void ProcessReceive(SocketAsyncEventArgs e)
        {
            // check if the remote host closed the connection
            if (e.SocketError == SocketError.Success)
            {
                // Zero bytes with Success means the peer closed; no further receive is issued.
                if (e.BytesTransferred == 0)
                {
                    if (!isTerminated)
                    {
                        Dispose();
                        OnConnectionChanged(CommunicationActor.Server);
                    }
                    return;
                }
                if (e.BytesTransferred > 0)
                {
                    Int32 currentReadBytes = e.BytesTransferred;

                    // convert data from bytes into a readable string format to decode and deserialize
                    var currentString = this.Encoding.GetString(e.Buffer, e.Offset, currentReadBytes);
                    // The response header may span several buffers or share one with data;
                    // only the part after the blank line ending the header is processed.
                    if (currentString.StartsWith(LegacyConstants.StreamerServiceMessageHeader))
                    {
                        isHeaderPending = true;
                    }
                    if (isHeaderPending)
                    {
                        var headerEnd = currentString.IndexOf(LegacyConstants.CRLF + LegacyConstants.CRLF);
                        if (headerEnd == -1)
                        {
                            currentString = String.Empty;
                        }
                        else
                        {
                            isHeaderPending = false;
                            currentString = currentString.Substring(headerEnd + LegacyConstants.CRLF.Length * 2);
                        }
                    }
                    if (currentString.Length > 0) // ignore response header
                    {
                        // The lookbehind splits after each line feed and keeps it in the pieces,
                        // so "a\r\nb" becomes "a\r\n" and "b".
                        var allMessages = Regex.Split(currentString, "(?<=[" + LegacyConstants.LineFeed + "])");
                            
                        foreach (var item in allMessages)
                        {
                            // an exact package ends with #0#\r\n
                            if (item.LastIndexOf(LegacyConstants.CarriageReturn) != -1)
                            {
                                // if multipackets are used, then multiple packages will be contained in one read operation.
                                isPacketOpened = !isPacketOpened;

                                // A packet is complete on every second CR-bearing item; CRLF pairs
                                // are removed before it is handed out.
                                if (!isPacketOpened)
                                {
                                    // handle single packet
                                    receivedDataFragment += item.Replace(LegacyConstants.CRLF, String.Empty);

                                    OnResponseBlockReceived(receivedDataFragment);

                                    // reset packet read buffer
                                    receivedDataFragment = String.Empty;
                                }
                            }
                            else
                            {
                                // Items without a CR are partial lines and are kept until the
                                // closing line arrives.
                                receivedDataFragment += item;
                            }
                            
                        }// endfor
                    } // end if ignore
                }
                
                var connectedSocket = e.ConnectSocket;
                // A synchronous completion recurses; a long burst of synchronous receives deepens
                // the stack.
                if (!connectedSocket.ReceiveAsync(e))
                {
                    ProcessReceive(e);
                }
            }
            else if (!isTerminated) 
            {
                OnConnectionChanged(CommunicationActor.Server, new SocketException((int)e.SocketError)); 
            }
        }

        private void ProcessSend(SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                Socket sendingSocket = e.UserToken as Socket;

                // Reuses the same event args and its buffer for receiving once the request is
                // sent.
                if (!sendingSocket.ReceiveAsync(e))
                {
                    ProcessReceive(e);
                }
            }
            else if (!isTerminated) 
            {
                OnConnectionChanged(CommunicationActor.Server, new SocketException((int)e.SocketError)); 
            }
        }
        
        /// <summary>
        /// support routine for the .Net interface to destroy the contained operations
        /// </summary>
        public void Dispose()
        {
            // signal stopped connection state to clients
            this.IsStreaming = false;

            // Release the socket.
            if (this.socketEventArg != null)
            {
                // Shutdown throws if the socket is not connected; callers that dispose before
                // connect completes get that exception.
                if (this.socketEventArg.ConnectSocket != null)
                {
                    // force shuttdown
                    this.socketEventArg.ConnectSocket.Shutdown(SocketShutdown.Both);
                    this.socketEventArg.ConnectSocket.Dispose();
                }
                // After this the instance must not be reused; Connect creates new event args to
                // recover.
                this.socketEventArg.Dispose();
            }
        }
    }
}
