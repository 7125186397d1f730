/*
 * Runs one process-wide client session against the HTTP servers and the streaming server. It signs
 * in and keeps the session alive with a timer-driven heartbeat. It sends cloud load and save,
 * issue report, mail and data requests, and turns the responses into events. Public request
 * methods first require credentials, then check the authorization status and the network status;
 * depending on those they post at once, queue the message, or report through CommunicationError.
 * Queued requests wait in blockedMessages until a reconnect, a successful login or a good
 * heartbeat calls CheckQueuedMessages, which replays them through the same public methods. Status
 * and oldStatus are shared by all handlers so that a failed sign-in or sign-out can roll back, and
 * both timers are DispatcherTimers, so their ticks run on the dispatcher of the thread that
 * created them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Threading;

using Markers.Communication.Infrastructure;
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication
{
    /// <summary>
    /// Defines the communication interface used internal communication (communicating with the Markers IC servers).
    /// </summary>
    public sealed class CommunicationManager
    {
        #region Singleton handling

        /// <summary>
        /// Holds the static instance of the CommunicationManager.
        /// </summary>
        private static volatile CommunicationManager instance;

        /// <summary>
        /// Shared lock object: it guards the lazy creation of the single instance and also the
        /// writes in the ServerEncoding setter.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Locks and observes the instance of the CommunicationManager.
        /// </summary>
        public static CommunicationManager Instance
        {
            get
            {
                // Double-checked locking: the unlocked test avoids taking the lock on every access
                // once the instance exists, and the volatile field makes the published reference
                // visible to other threads.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // Tested again inside the lock because two threads can both pass the outer
                        // check; only the first thread to enter creates the instance, and the
                        // second sees it already set.
                        if (instance == null) instance = new CommunicationManager();
                    }
                }

                return instance;
            }
        }

        #endregion Singleton handling

        #region Fields

        /// <summary>
        /// The opening part of the HTML page used to present login errors.
        /// </summary>
        private const string HtmlErrorPagePrefix = "<!DOCTYPE html><html><head><meta content=\"text/html; charset=utf-8\" http-equiv=\"Content-Type\"><style>\r\n\t                                            body{\r\n\t\t                                            font-family:Verdana, Geneva, Tahoma, sans-serif;\r\n\t\t                                            font-size:12px;\r\n\t\t                                            background-color: #BFDBFF;\r\n\t\t                                            padding: 0;\r\n                                                    margin: 0;\r\n\t                                            }\r\n\t\r\n\t                                            #head{\r\n\t\t                                            background-color:blue;\r\n\t\t                                            color:white;\r\n\t\t                                            font-weight:bold;\r\n\t\t                                            padding:5px;\r\n\t\t                                            margin-bottom:5px;\r\n                                                }\r\n\r\n                                                #message{\r\n                                                    padding:5px;\r\n                                                }\r\n                                            </style>\r\n                                            </head>\r\n\r\n                                            <body>";

        /// <summary>
        /// The closing part of the HTML page used to present login errors.
        /// </summary>
        private const string HtmlErrorPageSuffix = "</body></html>";

        /// <summary>
        /// Encoding used to turn strings into bytes for the server and back; SetDefaults sets it to
        /// UTF-8.
        /// </summary>
        private Encoding encoding;

        private string streamerUri = string.Empty;

        /// <summary>
        /// Backing field for StreamerPort. It starts at zero, so the first assignment from
        /// SetDefaults always differs from it and goes through the port validation.
        /// </summary>
        private int streamerPort;

        private string serverUri = string.Empty;

        /// <summary>
        /// The status held before the latest real change. General_PostFailed and the synchronous
        /// failure paths of sign-in and sign-out restore it, and it is passed as the previous value
        /// in AuthorizationStatusChanged.
        /// </summary>
        private AuthorizationStatus oldStatus;

        /// <summary>
        /// Backing field for Status; GetIntradayData and RequestData read it directly rather than
        /// through the property.
        /// </summary>
        private AuthorizationStatus currentStatus;

        /// <summary>
        /// Stores the instance of the connectivity checker infrastructure that monitors the accessibility of the Markers IC servers.
        /// </summary>
        private ConnectivityChecker connectivityChecker;

        /// <summary>
        /// Indicates the status of the network in accordance with the application.
        /// </summary>
        private ConnectivityStatus connectivityStatus;

        /// <summary>
        /// Stores the IP address for the proxy server.
        /// </summary>
        public readonly WebProxy Proxy;

        /// <summary>
        /// Encapsulate the heartbeat operations.
        /// </summary>
        private DispatcherTimer heartBeatTimer;

        /// <summary>
        /// Internal runtime worker to observe the legacy session workflow.
        /// </summary>
        private HttpConnectionWorker heartBeatWorker;

        /// <summary>
        /// Counts heartbeat ticks for the periodic forced garbage collection in HeartBeat_Tick;
        /// after the first cycle it runs through 1 to 9.
        /// </summary>
        private int counter;

        /// <summary>
        /// Stays true until the first successful login, so StartupServerDate keeps the server date
        /// of that first sign-in and later re-logins do not overwrite it.
        /// </summary>
        private bool isFirstLogin = true;

        /// <summary>
        /// Requests held while the network is not connected; CheckQueuedMessages drains them in
        /// first-in, first-out order.
        /// </summary>
        private Queue<QueuedMessage> blockedMessages;

        /// <summary>
        /// Retries the intraday load and the stream start every three seconds until streaming
        /// reports Connected.
        /// </summary>
        private DispatcherTimer streamingRetryTimer;

        /// <summary>
        /// A single long-lived streaming worker; its message is created lazily in
        /// StartRealtimeStreamer and reused across restarts.
        /// </summary>
        private HttpStreamConnectionWorker streamer;

        #endregion Fields

        #region Helpers

        /// <summary>
        /// Initiates the default values of the stored data.
        /// </summary>
        private void SetDefaults()
        {
            // Starting state: no session exists until InitializeCommunication gets a successful
            // login reply.
            Status = AuthorizationStatus.NotAuthorized;
            encoding = System.Text.Encoding.UTF8;
            // An app setting overrides the built-in default; the fallback applies only when the
            // key is missing. Assigning through HttpServerUri also resets Status to NotAuthorized.
            HttpServerUri = System.Configuration.ConfigurationManager.AppSettings["DefaultServerUri"] ?? LegacyConstants.DefaultServerUri;
            StreamerServerUri = System.Configuration.ConfigurationManager.AppSettings["DefaultStreamServerHttpUri"] ?? LegacyConstants.DefaultStreamServerHttpUri;
            // Goes through the StreamerPort setter, so the default constant must be one of the
            // supported port values or construction throws NotSupportedException.
            StreamerPort = int.Parse(LegacyConstants.DefaultStreamerPort);
            // These rates must exist before InitHeartbeatWorker reads the heartbeat interval from
            // them, which is why the constructor calls SetDefaults first.
            SuggestedRefreshRates = new TimedRefreshRates(1, 1, 10);
            this.connectivityChecker = new ConnectivityChecker();
            // The handler updates NetworkStatus, and its change handling uses heartBeatTimer, the
            // streamer and blockedMessages, so those are expected to exist before the first
            // connectivity notification arrives.
            this.connectivityChecker.ConnectivityChanged += this.ConnectivityChanged;
            // Process-wide setting: allows ServicePoint-based HTTP requests to open up to eight
            // concurrent connections per host, so it affects every such request in the process,
            // not only this class.
            System.Net.ServicePointManager.DefaultConnectionLimit = 8;
        }

        /// <summary>
        /// Maps the checker's boolean onto the two states it can produce; ServerUnavailable is
        /// never set here, only by a timed-out post or a timed-out stream.
        /// </summary>
        private void ConnectivityChanged(object sender, EventArgs e)
        {
            this.NetworkStatus = this.connectivityChecker.IsConnected ? ConnectivityStatus.Connected : ConnectivityStatus.Disconnected;
        }

        #endregion Helpers

        #region Common use

        /// <summary>
        /// Raised ouce the connectivity status changed.
        /// </summary>
        public event EventHandler<EventArgs> NetworkStatusChanged;

        /// <summary>
        /// Raised once the communication error occured.
        /// </summary>
        public event EventHandler<CommunicationErrorEventArgs> CommunicationError;

        /// <summary>
        /// Gets or sets the encoding of the server. Default is UTF-8.
        /// </summary>
        public Encoding ServerEncoding
        {
            get
            {
                return encoding;
            }
            set
            {
                // Writes take the shared lock while reads return the field without locking.
                lock (syncRoot)
                {
                    encoding = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the streaming server, if the communication protocol was configured to use streaming. Default is localhost.
        /// </summary>
        public string StreamerServerUri
        {
            get { return streamerUri; }
            set { streamerUri = value; }
        }

        /// <summary>
        /// Gets or sets the streaming port number (8081 for a default configuration). Should match the streamer server's port number.
        /// </summary>
        public int StreamerPort
        {
            get { return streamerPort; }
            // Only the three port constants are accepted. Assigning the current value returns
            // early without validation; any value outside the three constants throws
            // NotSupportedException and leaves the field unchanged.
            set
            {
                // Check supported values.
                int[] supportedPortValues = new int[]
                {
                    int.Parse(LegacyConstants.AlternateStreamerPort),
                    int.Parse(LegacyConstants.DefaultStreamerPort),
                    int.Parse(LegacyConstants.AlternateStreamerPort8080)
                };

                // Switching port only when new value is passed to the setter.
                if (value != streamerPort)
                {
                    if (supportedPortValues.Contains(value))
                    {
                        streamerPort = value;
                    }
                    else
                    {
                        throw new NotSupportedException(LegacyErrors.StreamingInvalidPortError);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the Uri of the Markers IC server. Default is localhost.
        /// </summary>
        public string HttpServerUri
        {
            get { return serverUri; }
            // Changing the server drops authorization without raising AuthorizationStatusChanged,
            // so a new sign-in is needed before requests go to the new address.
            set
            {
                this.Status = AuthorizationStatus.NotAuthorized;
                serverUri = value;
            }
        }

        /// <summary>
        /// Indicates the current authorization status of the messaging infrastracture.
        /// </summary>
        public AuthorizationStatus Status
        {
            get
            {
                return currentStatus;
            }
            // Records the previous value only on a real change. Example: Authorized to Terminating
            // leaves oldStatus Authorized; if the logout post then fails, General_PostFailed sets
            // Status back to Authorized and oldStatus becomes Terminating. Assigning the current
            // value again keeps oldStatus as it was.
            private set
            {
                if (value != this.Status)
                {
                    oldStatus = this.Status;
                    currentStatus = value;
                }
            }
        }

        /// <summary>
        /// Indicates the current connectivity status of the messaging infrastracture.
        /// </summary>
        public ConnectivityStatus NetworkStatus
        {
            get
            {
                return connectivityStatus;
            }
            // Change handling runs only when the value actually differs, so repeated notifications
            // with the same state do not drain the queue or suspend streaming a second time.
            private set
            {
                if (connectivityStatus != value)
                {
                    connectivityStatus = value;
                    OnNetworkStatusChanged();
                }
            }
        }

        /// <summary>
        /// Represents the current authorized credentials.
        /// </summary>
        internal Credentials Credentials { get; set; }

        /// <summary>
        /// Server suggested refresh rates.
        /// </summary>
        public TimedRefreshRates SuggestedRefreshRates { get; set; }

        /// <summary>
        /// Indicates the Channel uri value.
        /// </summary>
        public string PageUri { get; set; }

        /// <summary>
        /// Indicates the parameters value
        /// </summary>
        public string Parameters { get; set; }

        #endregion Common use

        #region Session handling

        /// <summary>
        /// Order matters: defaults and refresh rates first, then the streaming worker, then the
        /// heartbeat timer that reads the refresh rates, then the queue. The constructor is
        /// private, so the Instance property is the only way to get an object.
        /// </summary>
        private CommunicationManager()
        {
            SetDefaults();
            InitStreaming();
            InitHeartbeatWorker();
            InitQueueing();

            // Proxy settings are read once at construction and exposed as a read-only field.
            Proxy = WebProxy.GetDefaultProxy();
        }

        /// <summary>
        /// Sends the data request message to the server
        /// </summary>
        /// <param name="message">The request message for sending to the server</param>
        /// <param name="successAction">The delegate that handles the response</param>
        public void RequestData(BaseRequest message, Action<ResponseEventArgs> successAction)
        {
            // No Credentials: cannot connect
            if (this.Credentials == null)
            {
                // Missing credentials are reported as an error event, not thrown, and
                // successAction is never called.
                OnCommunicationError(new NullReferenceException(LegacyErrors.NullCredentials));
                return;
            }

            // Four outcomes: connected and authorized posts now; connected but not authorized may
            // start a sign-in and discards this message; disconnected and authorized queues the
            // message with its callback; disconnected and not authorized does nothing.
            if (NetworkStatus == ConnectivityStatus.Connected)
            {
                if (this.Status == AuthorizationStatus.Authorized)
                {
                    // Create worker
                    HttpConnectionWorker fetchWorker = new HttpConnectionWorker(message);
                    // Credentials are copied onto the message on each call, so cookies renewed by
                    // a later login are sent.
                    message.Cookies = this.Credentials.Cookies;
                    message.UserId = this.Credentials.UserId;
                    // The callback runs for every reply, including empty and error replies;
                    // detecting errors and parsing are left to successAction.
                    fetchWorker.ResponseReceived += (sender, e) =>
                    {
                        successAction.Invoke(e);
                    };

                    // Handling error
                    fetchWorker.PostFailed += this.General_PostFailed;

                    // Send the message
                    fetchWorker.Post();
                }
                else
                {
                    // No authorizaiton: creating one
                    if (!this.IsUserRequestedLogout && this.currentStatus != AuthorizationStatus.Authorizing && this.Credentials != null)
                    {
                        // A sign-in is started only if the user did not sign out and none is
                        // already in flight; the data request that triggered it is not retried
                        // afterwards.
                        this.InitializeCommunication();
                    }
                }
            }
            else
            {
                if (this.Status == AuthorizationStatus.Authorized)
                {
                    this.Enqueue(message, successAction);
                }
            }
        }

        private EventHandler<ResponseEventArgs> EncapsulateHandler(Action<ResponseEventArgs> handler)
        {
            return (sender, e) =>
            {
                if (e.Response.Length > 0)
                {
                    handler.Invoke(e);
                }
            };
        }

        /// <summary>
        /// Failure action (worecker).
        /// </summary>
        private void General_PostFailed(object sender, ExceptionEventArgs e)
        {
            // Turn back old status if the authorization is was working.
            if (this.Status == AuthorizationStatus.Authorizing || this.Status == AuthorizationStatus.Terminating)
            {
                // A failure during sign-in or sign-out rolls the status back to what it was
                // before that transition. Failures in other states leave it as is.
                this.Status = oldStatus;
            }

            // Session connection fails
            if (e.ExceptionInfo.InnerException != null && e.ExceptionInfo.InnerException is System.TimeoutException)
            {
                // Modify the connectivity state and notify the relevant parties.
                if (this.NetworkStatus == ConnectivityStatus.Connected)
                {
                    // Only a timeout inside the failure, and only while Connected, marks the
                    // server unavailable; HeartBeat_Tick then switches to the ping interval and
                    // RestoreConnectivity switches back after the next good heartbeat.
                    this.NetworkStatus = ConnectivityStatus.ServerUnavailable;
                    // The running stream is stopped and a StreamMessage queued, so replaying the
                    // queue restarts streaming once the server answers again.
                    SuspendStreaming();
                }
            }

            // CommunicationError must called after are all services informed about exceptions.
            this.OnCommunicationError(new Exception(e.ExceptionInfo.Message, e.ExceptionInfo));
        }

        /// <summary>
        /// Notifies all observers about connectivity status change.
        /// </summary>
        private void OnNetworkStatusChanged()
        {
            // Notify mighty observers
            if (this.NetworkStatusChanged != null)
            {
                // Observers receive null event arguments and must read NetworkStatus themselves.
                this.NetworkStatusChanged.Invoke(this, null);
            }

            // Restart heartbeat, if it was suspended here.
            if (!this.heartBeatTimer.IsEnabled && this.NetworkStatus == ConnectivityStatus.Connected)
            {
                // With the heartbeat timer stopped, nothing else would drain the queue on
                // reconnect, so it is drained here; while the timer runs, the next good heartbeat
                // reply does it.
                this.CheckQueuedMessages();
            } 
            else if (this.NetworkStatus == ConnectivityStatus.Disconnected)
            {
                // Going offline stops an open stream and queues a StreamMessage so streaming
                // resumes when the queue is replayed.
                this.SuspendStreaming();
            }
        }

        /// <summary>
        /// Forwards notifications to the relevant service subscribers.
        /// </summary>
        private void OnCommunicationError(Exception e)
        {
            // Without subscribers the error is dropped entirely, including both log entries below.
            if (this.CommunicationError != null)
            {
                // Ampersands in the current parameters are replaced with underscores before the
                // parameters go into the technical log line.
                string parameters = (Instance.Parameters ?? string.Empty).Replace("&", "_"); 
                
                string serverDate = string.Empty;

                if (this.ServerDate != null)
                {
                    serverDate = this.ServerDate.Value.ToString();
                }

                // Messages containing any of four fixed phrases about receive failures or closed
                // connections are kept out of the technical log; they are still logged as warnings
                // and raised to subscribers below.
                if (!e.Message.Contains("An unexpected error occurred on a receive") && !e.Message.Contains("Váratlan hiba történt fogadáskor") && !e.Message.Contains("The connection was closed unexpectedly") && !e.Message.Contains("A kapcsolat váratlanul megszakadt"))
                {
                 // Technical line layout: server date (empty when none is known yet), local time,
                 // the error message, the current page URI and the sanitised parameters.
                 Logger.Instance.LogTechnicalDetails(string.Format("Hiba: Szerveridő {0}; Gépidő {1}; {2}; {3}; {4}", serverDate, DateTime.Now.ToString("yyyy.MM.dd H:mm:ss"), e.Message, PageUri, parameters));
                }

                Logger.Instance.Log(string.Format("{0} Hiba: {1}", Model.Infrastructure.ModelResources.Logger_Group_Communication, e.Message), Logger.LogType.Warning);

                // Raised last, after logging, with the original exception wrapped in the event
                // arguments.
                this.CommunicationError.Invoke(this, new CommunicationErrorEventArgs(e));
            }
        }

        #endregion Session handling

        #region Cloud connectivity

        /// <summary>
        /// Raised once a requested cloud item save operation successfully completed.
        /// </summary>
        public event EventHandler<CloudDataUpdateEventArgs> Saved;

        /// <summary>
        /// Raised once a requested cloud item load operation successfully completed.
        /// </summary>
        public event EventHandler<CloudDataRetrieveEventArgs> Loaded;

        /// <summary>
        /// Deletes the saved datas and requests to load the default values.
        /// </summary>
        [Obsolete]
        public void LoadFactoryDefaults()
        {
            if (this.Credentials == null)
            {
                this.OnCommunicationError(new NullReferenceException(LegacyErrors.NullCredentials));
                return;
            }

            if (Status != AuthorizationStatus.Authorized)
            {
                OnCommunicationError(new InvalidOperationException(string.Format(LegacyErrors.InvalidStatus, LegacyConstants.MessagingLoginRequest, Status)));
            }
        }

        /// <summary>
        /// Requests the user data from the server
        /// </summary>
        public void RequestCloudData(string token = "")
        {
            if (this.Credentials == null)
            {
                this.OnCommunicationError(new NullReferenceException(LegacyErrors.NullCredentials));
                return;
            }

            // Only an authorized session may load; the network state then decides between posting
            // now and queueing.
            if (Status == AuthorizationStatus.Authorized)
            {
                // Carries the user id and session cookies from the current credentials plus the
                // optional token, which defaults to empty.
                CloudLoadMessage message = new CloudLoadMessage { UserId = this.Credentials.UserId, Cookies = this.Credentials.Cookies, Token = token };

                if (NetworkStatus == ConnectivityStatus.Connected)
                {
                    HttpConnectionWorker fetchWorker = new HttpConnectionWorker(message);
                    fetchWorker.ResponseReceived += LoadRequest_ResponseReceived;
                    fetchWorker.PostFailed += General_PostFailed;
                    fetchWorker.Post();
                }
                else
                {
                    // Queued without a callback: on replay CheckQueuedMessages calls
                    // RequestCloudData again with the stored token, which attaches
                    // LoadRequest_ResponseReceived anew.
                    this.Enqueue(message);
                }
            }
            else
            {
                // Not authorized, including while a sign-in is in progress: the request is
                // rejected through CommunicationError and not queued.
                OnCommunicationError(new InvalidOperationException(string.Format(LegacyErrors.InvalidStatus, LegacyConstants.MessagingLoginRequest, Status)));
            }
        }

        private void LoadRequest_ResponseReceived(object sender, ResponseEventArgs e)
        {
            string[] received = e.Response;

            // Empty replies are ignored without raising any event.
            if (received.Length > 0)
            { 
                if (!BaseResponse.IsErrorMessage(received))
                {
                    try
                    {
                        // A parse failure is caught below; on success Loaded carries both the
                        // per-key status and the raw values.
                        CloudLoadResponse response = CloudLoadResponse.Deserialize(received);
                        OnLoaded(response.DataUpdateStatus, response.Results);
                    }
                    catch (Exception ex)
                    {
                        // The raw lines are joined one per line so the malformed XML can be read
                        // in the technical log.
                        string log = string.Empty;
                        foreach (string part in received)
                        {
                            log += part + Environment.NewLine;
                        }
                        Logger.Instance.LogTechnicalDetails(Model.Infrastructure.ModelResources.Logger_Group_Cloud + " Érvénytelen XML formátum: " + Environment.NewLine + log);

                        // Subscribers receive the raw lines and the original exception inside
                        // CloudSerializationException.
                        OnCommunicationError(new CloudSerializationException(received, ex.Message, ex));
                    }
                }
                else
                {
                    // Only the first reply line goes into the error text.
                    OnCommunicationError(new Exception(string.Format(LegacyErrors.DeserializationError, received[0])));
                }
            }
        }

        /// <summary>
        /// Does the same conversion on a given dictionary as the legacy client does.
        /// </summary>
        [Obsolete]
        private Dictionary<string, string> ConvertFromBase64(Dictionary<string, string> collection)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (var item in collection)
            {
                byte[] decodedBytes = Convert.FromBase64String(item.Value);
                result.Add(item.Key, this.ServerEncoding.GetString(decodedBytes, 0, decodedBytes.Length));
            }

            return result;
        }

        /// <summary>
        /// Does the same conversion on the given cloud collection as the legacy client does.
        /// </summary>
        [Obsolete]
        private Dictionary<string, string> ConvertToBase64(Dictionary<string, string> collection)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (var item in collection)
            {
                string converted = Convert.ToBase64String(this.ServerEncoding.GetBytes(item.Value));
                result.Add(item.Key, converted);
            }

            return result;
        }

        /// <summary>
        /// Sends save request to the cloud
        /// </summary>
        /// <param name="collection">The collection for sending</param>
        public void UpdateCloudData(Dictionary<string, string> collection)
        {
            if (this.Credentials == null)
            {
                this.OnCommunicationError(new NullReferenceException(LegacyErrors.NullCredentials));
                return;
            }

            if (Status == AuthorizationStatus.Authorized)
            {
                // The whole collection is sent as given; the same credential fields as the load
                // request are attached.
                CloudSaveMessage message = new CloudSaveMessage { UserId = this.Credentials.UserId, Cookies = this.Credentials.Cookies, Collection = collection };

                if (NetworkStatus == ConnectivityStatus.Connected)
                {
                    HttpConnectionWorker saveWorker = new HttpConnectionWorker(message);
                    saveWorker.ResponseReceived += SaveRequest_ResponseReceived;
                    saveWorker.PostFailed += General_PostFailed;
                    saveWorker.Post();
                }
                else
                {
                    // Queued without a callback; replay calls UpdateCloudData with the stored
                    // collection.
                    this.Enqueue(message);
                }
            }
            else
            {
                OnCommunicationError(new InvalidOperationException(string.Format(LegacyErrors.InvalidStatus, LegacyConstants.MessagingLoginRequest, Status)));
            }
        }

        private void SaveRequest_ResponseReceived(object sender, ResponseEventArgs e)
        {
            string[] received = e.Response;

            if (received.Length > 0)
            {
                if (!BaseResponse.IsErrorMessage(received))
                {
                    // DataUpdateStatus holds the per-key result returned by the server, which
                    // Saved passes on.
                    CloudSaveResponse response = CloudSaveResponse.Deserialize(received);
                    this.OnSaved(response.DataUpdateStatus);
                }
                else
                {
                    OnCommunicationError(new Exception(string.Format(LegacyErrors.DeserializationError, received[0])));
                }
            }
        }

        /// <summary>
        /// Notify save success event subscribers
        /// </summary>
        /// <param name="dataUpdateStatus">Indicating the updated fields and thear status</param>
        private void OnSaved(Dictionary<string, CloudDataStatus> dataUpdateStatus)
        {
            if (this.Saved != null)
            {
                this.Saved.Invoke(this, new CloudDataUpdateEventArgs(dataUpdateStatus));
            }
        }

        /// <summary>
        /// Notify load success event subscribers
        /// </summary>
        /// <param name="dataUpdateStatus">Indicating the updated fields and thear status</param>
        private void OnLoaded(Dictionary<string, CloudDataStatus> dataUpdateStatus, Dictionary<string, string> rawData)
        {
            if (this.Loaded != null)
            {
                this.Loaded.Invoke(this, new CloudDataRetrieveEventArgs(dataUpdateStatus, rawData));
            }
        }
        #endregion Cloud connectivity

        #region Heartbeat

        /// <summary>
        /// Inits the heartbeat infrastructure.
        /// </summary>
        private void InitHeartbeatWorker()
        {
            // The timer is created but not started; Login_ResponseReceived starts it after a
            // successful sign-in and TerminateCommunication stops it.
            this.heartBeatTimer = new DispatcherTimer();
            // One worker is reused for every heartbeat; HeartBeat_Tick replaces its message before
            // each post.
            this.heartBeatWorker = new HttpConnectionWorker(null);

            // TimeSpan(0, 0, n) is n seconds; the interval is set once here and later changed only
            // by the ping switch in HeartBeat_Tick and by RestoreConnectivity.
            this.heartBeatTimer.Interval = new TimeSpan(0, 0, this.SuggestedRefreshRates.Heartbeat);
            this.heartBeatTimer.Tick += new EventHandler(HeartBeat_Tick);

            // A failed heartbeat goes through the shared failure handler, so a timeout marks the
            // server unavailable and suspends streaming.
            this.heartBeatWorker.PostFailed += new EventHandler<ExceptionEventArgs>(this.General_PostFailed);
            this.heartBeatWorker.ResponseReceived += new EventHandler<ResponseEventArgs>(this.HeartBeat_ResponseReceived);
        }

        /// <summary>
        /// Raised when the heartbeat timer tick. Executes a new heartbeat request.
        /// </summary>
        private void HeartBeat_Tick(object sender, EventArgs e)
        {
            // No heartbeat while the network is Disconnected; the timer keeps ticking, so
            // heartbeats resume without a restart once connectivity returns.
            if (this.NetworkStatus != ConnectivityStatus.Disconnected)
            {
                // Optimize garbage collector
                if (this.counter == 9)
                {
                    // Trace: counter starts at 0 and ticks 1 to 9 raise it to 9; tick 10 resets
                    // it, collects, and leaves it at 1, so after the first forced collection one
                    // follows every nine ticks.
                    this.counter = 0;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                this.counter++;

                // Built fresh on each tick from the current credentials so cookies renewed by a
                // re-login are sent.
                this.heartBeatWorker.Message = new HeartbeatMessage { UserId = this.Credentials.UserId, Cookies = this.Credentials.Cookies };
                
                if (this.NetworkStatus == ConnectivityStatus.ServerUnavailable)
                {
                    // While the server is unavailable the heartbeat runs at the ping interval;
                    // RestoreConnectivity puts the heartbeat interval back after a good reply.
                    this.heartBeatTimer.Interval = new TimeSpan(0, 0, this.SuggestedRefreshRates.Ping);
                }

                if (this.Status == AuthorizationStatus.Authorized)
                {
                    // The timer keeps running while not authorized, but only an authorized session
                    // posts a heartbeat.
                    this.heartBeatWorker.Post();
                }
            }
        }

        /// <summary>
        /// Raised when the heartbeat request has been completed. Handles the hearbeat response and checks for queued messages.
        /// </summary>
        private void HeartBeat_ResponseReceived(object sender, ResponseEventArgs e)
        {
            string[] received = e.Response;

            // Do not handle empty return values.
            if (received.Length > 0)
            {
                if (!BaseResponse.IsErrorMessage(received))
                {
                    // Any non-error reply shows the server is reachable, so an unavailable state
                    // returns to Connected before the reply is parsed.
                    this.RestoreConnectivity();
                    var response = HeartbeatResponse.Deserialize(received);

                    // Date always comes with all the responses
                    this.ServerDate = response.ServerTime;

                    // Rates from the reply replace the suggestion; they reach the timer only the
                    // next time its interval is reassigned.
                    var timedRefreshs = new TimedRefreshRates(response.Best5RefreshRate, response.IntraRefreshRate, response.BETRefreshRate);
                    if (this.SuggestedRefreshRates != timedRefreshs)
                    {
                        this.SuggestedRefreshRates = timedRefreshs;
                    }

                    // A good heartbeat is one of the points where queued requests are replayed.
                    this.CheckQueuedMessages();
                }
                else
                {
                    // Expire session if the response is authorization issue. Do not worry about the other messages right now.
                    if (BaseResponse.IsAuthorizationErrorMessage(received))
                    {
                        // Only an authorized session is expired; the event reports oldStatus as
                        // the previous state and no response object.
                        if (this.Status == AuthorizationStatus.Authorized)
                        {
                            this.Status = AuthorizationStatus.NotAuthorized;
                            this.OnAuthorizationStatusChanged(oldStatus, this.Status, null);

                            // Automatically log back in if the credentials are present

                            if (!this.IsUserRequestedLogout && this.Status != AuthorizationStatus.Authorizing)
                            {
                                // A re-login with the stored credentials is skipped only when the
                                // user signed out.
                                this.InitializeCommunication();
                            }

                            // An authorization error is still an answer from the server, so an
                            // unavailable state is restored here as well.
                            this.RestoreConnectivity();
                        }
                    }
                    else
                    {
                        // Other error replies are reported with their first line and leave the
                        // session as it is.
                        this.OnCommunicationError(new Exception(string.Format(LegacyErrors.GenericLegacyCommunicationException, received[0])));
                    }
                }
            }
        }

        private void RestoreConnectivity()
        {
            // Only ServerUnavailable is reversed here; Disconnected is changed only by the
            // connectivity checker. Setting Connected runs OnNetworkStatusChanged, which drains
            // the queue if the heartbeat timer is stopped.
            if (this.NetworkStatus == ConnectivityStatus.ServerUnavailable)
            {
                this.NetworkStatus = ConnectivityStatus.Connected;
                this.heartBeatTimer.Interval = new TimeSpan(0, 0, this.SuggestedRefreshRates.Heartbeat);
            }
        }
        #endregion Heartbeat

        #region Error reporting

        /// <summary>
        /// Raised once the issue have been reported to the recipient (success).
        /// </summary>
        public event EventHandler<EventArgs> IssueReported;

        /// <summary>
        /// Sends the user-entered text to the host(s).
        /// </summary>
        /// <param name="content">The text to report.</param>
        /// <param name="subject">The recipient of the message.</param>
        public void ReportIssue(string content, ReportSubject subject = ReportSubject.ProductOwner)
        {
            // Dispatch listener early if nothing is wrong
            if (this.Credentials == null)
            {
                this.OnCommunicationError(new NullReferenceException(LegacyErrors.NullCredentials));
                return;
            }

            if (Status == AuthorizationStatus.Authorized)
            {
                // Carries the user text and the report subject along with the credentials; the
                // subject defaults to the product owner.
                IssueReportMessage message = new IssueReportMessage { UserId = this.Credentials.UserId, Cookies = this.Credentials.Cookies, Data = content, Subject = subject };

                if (NetworkStatus == ConnectivityStatus.Connected)
                {
                    HttpConnectionWorker issueWorker = new HttpConnectionWorker(message);
                    issueWorker.ResponseReceived += Issue_ResponseReceived;
                    issueWorker.PostFailed += General_PostFailed;
                    issueWorker.Post();
                }
                else
                {
                    // Queued without a callback; replay calls ReportIssue with the stored text and
                    // subject.
                    this.Enqueue(message);
                }
            }
            else
            {
                OnCommunicationError(new InvalidOperationException(string.Format(LegacyErrors.InvalidStatus, LegacyConstants.MessagingLoginRequest, Status)));
            }
        }

        private void Issue_ResponseReceived(object sender, ResponseEventArgs e)
        {
            string[] received = e.Response;

            if (received.Length > 0)
            {
                if (!BaseResponse.IsErrorMessage(received))
                {
                    IssueReportResponse response = IssueReportResponse.Deserialize(received);
                    // A reply with Succeeded false raises neither IssueReported nor
                    // CommunicationError.
                    if (response.Succeeded)
                    {
                        OnIssueReported();
                    }
                }
                else
                {
                    OnCommunicationError(new Exception(string.Format(LegacyErrors.GenericLegacyCommunicationException, e.Response[0])));
                }
            }
        }

        private void OnIssueReported()
        {
            if (IssueReported != null)
            {
                IssueReported.Invoke(this, new EventArgs());
            }
        }

        #endregion Error reporting

        #region Logon

        /// <summary>
        /// Gets the server date returned in the last sign in or heartbeat messages.
        /// </summary>
        public DateTime? ServerDate { get; private set; }

        /// <summary>
        /// Gets or sets the server date returned in the last sign in only but not in the subsequent hearbeat messages.
        /// </summary>
        public DateTime? StartupServerDate { get; set; }

        /// <summary>
        /// Raised once a successful login or terminate performed on the portfolio servers.
        /// </summary>
        public event EventHandler<AuthorizationStatusChangeEventArgs> AuthorizationStatusChanged;

        /// <summary>
        /// Initializes the communication (sign in toward a portfolio service).
        /// </summary>
        public void InitializeCommunication()
        {
            // Dispatch listener early if nothing is wrong
            if (this.Credentials == null)
            {
                this.OnCommunicationError(new NullReferenceException(LegacyErrors.NullCredentials));
                return;
            }

            // Only a NotAuthorized session may sign in; calls during Authorizing, Authorized or
            // Terminating are reported as invalid-status errors.
            if (Status == AuthorizationStatus.NotAuthorized)
            {
                if (NetworkStatus == ConnectivityStatus.Connected)
                {
                    // Set before posting so that RequestData and the heartbeat handler, which
                    // check for Authorizing, do not start a second sign-in while this one is in
                    // flight.
                    this.Status = AuthorizationStatus.Authorizing;

                    // This is the only message that carries the partner code, user name and
                    // password; later requests use only the user id and cookies.
                    LoginMessage message = new LoginMessage();
                    message.PartnerCode = this.Credentials.PartnerCode;
                    message.UserId = this.Credentials.UserId;
                    message.UserName = this.Credentials.UserName;
                    message.Password = this.Credentials.Password;
                    message.Cookies = this.Credentials.Cookies;

                    HttpConnectionWorker loginWorker = new HttpConnectionWorker(message);
                    loginWorker.ResponseReceived += Login_ResponseReceived;
                    loginWorker.PostFailed += General_PostFailed;

                    try
                    {
                        // A synchronous failure restores the previous status and rethrows to the
                        // caller; asynchronous failures go to General_PostFailed, which also
                        // restores oldStatus.
                        loginWorker.Post();
                    }
                    catch
                    {
                        this.Status = oldStatus;
                        throw;
                    }
                }
                else
                {
                    // An empty LoginMessage is queued as a marker: CheckQueuedMessages discards
                    // everything queued before it and calls InitializeCommunication, which reads
                    // the credentials at that time.
                    this.Enqueue(new LoginMessage());
                }
            }
            else
            {
                OnCommunicationError(new InvalidOperationException(string.Format(LegacyErrors.InvalidStatus, LegacyConstants.MessagingLoginRequest, Status)));
            }
        }

        private void Login_ResponseReceived(object sender, ResponseEventArgs e)
        {
            string[] received = e.Response;

            if (received.Length > 0)
            {
                // Need to be loaded for indicative price calculation
                var xml = System.Xml.Linq.XDocument.Parse(string.Join(string.Empty, received), System.Xml.Linq.LoadOptions.PreserveWhitespace).Root;

                // The reply lines are joined without separators and parsed as one XML document
                // with whitespace kept; malformed text makes Parse throw before any status change.
                if (xml != null)
                {
                    LoginResponse response;

                    if (!BaseResponse.IsErrorMessage(xml))
                    {
                        response = LoginResponse.Deserialize(xml);

                        // Save context settings
                        this.Configuration = response.Configuration;
                        // Configuration and ServerDate are replaced on every successful login.
                        this.ServerDate = response.ServerDate;

                        // Set flag to preserve date value from Startup
                        if (isFirstLogin)
                        {
                            isFirstLogin = false;
                            // Only the first login of the process sets StartupServerDate.
                            this.StartupServerDate = response.ServerDate; 
                        }

                        // Notifying observers about the status change
                        this.Status = AuthorizationStatus.Authorized;
                        // oldStatus here is normally Authorizing, because InitializeCommunication
                        // set that status before posting.
                        this.OnAuthorizationStatusChanged(this.oldStatus, this.Status, response);

                        // User sign in states properly
                        this.IsUserRequestedLogout = false;

                        // Start heartbeat or do the next messages
                        if (!this.heartBeatTimer.IsEnabled)
                        {
                            // The heartbeat starts on the first successful login and keeps running
                            // across later re-logins.
                            this.heartBeatTimer.Start();
                        }

                        // Requests queued while the sign-in was pending are replayed now.
                        this.CheckQueuedMessages();
                    }
                    else
                    {
                        // A refused login returns to NotAuthorized without raising
                        // AuthorizationStatusChanged.
                        this.Status = AuthorizationStatus.NotAuthorized;
                        // XElement.Value concatenates all descendant text, which becomes the error
                        // text below.
                        string value = xml.Value;

                        // Acount already in use
                        if (LoginResponse.IsAccountAlreadyInUseErrorMessage(new string[]{ value }))
                        {
                            // The error is wrapped between the shared HTML prefix and suffix so
                            // subscribers can show it as a page.
                            this.OnCommunicationError(new InvalidOperationException(HtmlErrorPagePrefix + LegacyErrors.AccountAlreadyInUse + HtmlErrorPageSuffix));
                        }
                        else
                        {
                            // The server's error text goes into the message block of the same HTML
                            // layout.
                            string message = string.Format("<div id=\"head\"> A Portfolió szerverhez való bejelentkezési kísérlet során a következő hiba történt:</div><div id=\"message\">{0}</div>", value);

                            this.OnCommunicationError(new Exception(HtmlErrorPagePrefix + message + HtmlErrorPageSuffix));
                        }
                    }
                }
                else
                {
                    // A document without a root element is raised as an exception from the
                    // response handler, not through CommunicationError.
                    throw new InvalidCastException(LegacyErrors.InvalidHeader);
                }
            }
        }

        private void OnAuthorizationStatusChanged(AuthorizationStatus oldStatus, AuthorizationStatus newStatus, StatusChangeResponse response)
        {
            if (this.AuthorizationStatusChanged != null)
            {
                this.AuthorizationStatusChanged.Invoke(this, new AuthorizationStatusChangeEventArgs(oldStatus, newStatus, response));
            }
        }

        #endregion Logon

        #region Logout

        /// <summary>
        /// Indicates whether the user requested communication termination.
        /// </summary>
        internal bool IsUserRequestedLogout { get; private set; }

        /// <summary>
        /// Terminates the communication (sign out from a portfolio service).
        /// </summary>
        public void TerminateCommunication()
        {
            // Dispatch listener early if nothing is wrong
            if (this.Credentials == null)
            {
                this.OnCommunicationError(new NullReferenceException(LegacyErrors.NullCredentials));
                return;
            }

            // Only an authorized session may sign out; otherwise the call is reported as an
            // invalid-status error.
            if (Status == AuthorizationStatus.Authorized)
            {
                if (this.NetworkStatus == ConnectivityStatus.Connected)
                {
                    // The heartbeat and the stream are stopped before the logout post, so no
                    // heartbeat or stream traffic follows the sign-out request.
                    if (this.heartBeatTimer.IsEnabled)
                    {
                        this.heartBeatTimer.Stop();
                    }

                    if (this.streamer.IsStreamingEnabled)
                    {
                        this.StopStreaming();
                    }

                    LogoutMessage message = new LogoutMessage { UserId = this.Credentials.UserId, Cookies = this.Credentials.Cookies };
                    HttpConnectionWorker logoutWorker = new HttpConnectionWorker(message);

                    logoutWorker.ResponseReceived += Logout_ResponseReceived;
                    logoutWorker.PostFailed += General_PostFailed;
                    // Terminating is set just before the post, so a failure rolls back to
                    // Authorized through oldStatus.
                    this.Status = AuthorizationStatus.Terminating;
                    try
                    {
                        logoutWorker.Post();
                    }
                    catch
                    {
                        this.Status = oldStatus;
                        throw;
                    }
                }
                else
                {
                    // Queued as a marker while Status stays Authorized; on replay
                    // CheckQueuedMessages calls TerminateCommunication and then clears the queue.
                    this.Enqueue(new LogoutMessage());
                }
            }
            else
            {
                OnCommunicationError(new InvalidOperationException(string.Format(LegacyErrors.InvalidStatus, LegacyConstants.MessagingLogoutRequest, Status)));
            }
        }

        private void Logout_ResponseReceived(object sender, ResponseEventArgs e)
        {
            string[] received = e.Response;

            if (received.Length > 0)
            {
                if (!BaseResponse.IsErrorMessage(received))
                {
                    var response = LogoutResponse.Deserialize(received);
                    this.BookLogout(response);
                }
                else
                {
                    // An authorization error means the server no longer accepts the session, so it
                    // is booked as a completed logout without a response object.
                    if (BaseResponse.IsAuthorizationErrorMessage(received))
                    {
                        BookLogout();
                    }
                    else
                    {
                        // Other errors put the status back to Authorized directly and throw from
                        // the response handler; no AuthorizationStatusChanged is raised.
                        this.Status = AuthorizationStatus.Authorized;
                        throw new Exception(string.Format(LegacyErrors.LogoutFailed, e.Response[0]));
                    }
                }
            }
        }

        /// <summary>
        /// Raises the change with oldStatus, normally Terminating, as the previous state.
        /// </summary>
        private void BookLogout(LogoutResponse response = null)
        {
            this.Status = AuthorizationStatus.NotAuthorized;
            this.OnAuthorizationStatusChanged(oldStatus, this.Status, response);

            // Wipe credentials in order to prevent automatic login initialization.
            this.Credentials = null;
            // Blocks the automatic re-login paths in RequestData and the heartbeat handler until a
            // later successful login clears the flag.
            this.IsUserRequestedLogout = true;
        }

        #endregion Logout

        #region Queueing

        /// <summary>
        /// Number of waiting requests; zero when the queue has not been created yet.
        /// </summary>
        internal int QueueCount
        {
            get
            {
                if (this.blockedMessages != null)
                {
                    return this.blockedMessages.Count;
                }

                return 0;
            }
        }

        private void InitQueueing()
        {
            this.blockedMessages = new Queue<QueuedMessage>();
        }

        /// <summary>
        /// The action is used only when RequestData replays a data request; other request types are
        /// replayed through their public methods, which attach their own handlers.
        /// </summary>
        private void Enqueue(BaseRequest request, Action<ResponseEventArgs> action = null)
        {
           this.blockedMessages.Enqueue(new QueuedMessage(request, action));
        }

        private void CheckQueuedMessages()
        {
            if (this.blockedMessages.Count > 0)
            {
                // Check for the last logout; it can terminate the communication. Everything else must be jettisoned
                var terminateRequest = this.blockedMessages.LastOrDefault((req) => req.Request is LogoutMessage);

                // A queued logout overrides everything: sign-out runs, or is reported as invalid
                // when not authorized, and every queued message, including ones after it, is
                // dropped.
                if (terminateRequest != null)
                {
                    this.TerminateCommunication();
                    this.blockedMessages.Clear();
                }
                else
                {
                    // Check for the last Login attempt, everything setup in the core following that point is meaningless.
                    var loginRequest = this.blockedMessages.FirstOrDefault((req) => req.Request is LoginMessage);

                    // FirstOrDefault picks the earliest queued login, and the loop dequeues up to
                    // and including it, discarding what came before. Example: a queue of Cloud,
                    // Login, Mail leaves only Mail.
                    if (loginRequest != null)
                    {
                        while (this.blockedMessages.Dequeue() != loginRequest)
                        {
                        }

                        // After the sign-in starts, the rest stays queued and
                        // Login_ResponseReceived drains it on success. If the post throws
                        // InvalidOperationException, the remaining messages are replayed directly
                        // below.
                        try
                        {
                            this.InitializeCommunication();
                            return;
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }

                    // Starting regular message processing.
                    // Take requests one-by-one FIFO.
                    bool streamingStarted = false;
                    // Each request is replayed through its public method, which checks
                    // credentials, authorization and connectivity again.
                    while (this.blockedMessages.Count > 0)
                    {
                        var queuedMessage = this.blockedMessages.Dequeue();

                        var request = queuedMessage.Request;

                        // Only the first StreamMessage restarts streaming; later ones match no
                        // branch and are dropped, since one GetIntradayData call covers them.
                        if (request is StreamMessage && !streamingStarted)
                        {
                            streamingStarted = true;
                            this.GetIntradayData();
                        }
                        else if (request is IssueReportMessage)
                        {
                            var message = request as IssueReportMessage;
                            // The stored text and subject are sent again; a new ReportIssue call
                            // attaches a fresh response handler.
                            this.ReportIssue(message.Data, message.Subject);
                        }
                        else if (request is MarkerMailMessage)
                        {
                            var message = request as MarkerMailMessage;
                            // The stored address, subject and body are sent again through
                            // MarkerMailSend.
                            this.MarkerMailSend(message.Address, message.Subject, message.Body);
                        }
                        else if (request is CloudRequest)
                        {
                            if (request is CloudLoadMessage)
                            {
                                var message = request as CloudLoadMessage;
                                this.RequestCloudData(message.Token);
                            }
                            else if (request is CloudSaveMessage)
                            {
                                this.UpdateCloudData((request as CloudSaveMessage).Collection);
                            }
                        }
                        else if (request is PerItemBusinessRequest)
                        {
                            if (request is GetDataMessage)
                            {
                                // Queued here messages are doubled since we issue a request per Ticker.
                                var message = request as GetDataMessage;
                                // A data request is sent only if no later request for the same
                                // instrument is still waiting. Example: with A(id 5), B(id 7),
                                // C(id 5) queued, A is skipped because C is still waiting, then B
                                // and C are sent, each with its own stored callback.
                                if (this.blockedMessages.LastOrDefault(r => r.Request is GetDataMessage && (r.Request as GetDataMessage).InstrumentId == message.InstrumentId) == null)
                                {
                                    this.RequestData(message, queuedMessage.Action);
                                }
                            }
                            else if (request is GetDataByAmountMessage)
                            {
                                // Queued here messages are doubled since we issue a request per Ticker.
                                var message = request as GetDataByAmountMessage;
                                // Same rule for amount-based requests: only the last queued
                                // request per instrument is sent.
                                if (this.blockedMessages.LastOrDefault(r => r.Request is GetDataByAmountMessage && (r.Request as GetDataByAmountMessage).InstrumentId == message.InstrumentId) == null)
                                {
                                    this.RequestData(message, queuedMessage.Action);
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion Queueing

        #region Streaming

        /// <summary>
        /// Stores the configuration received during authorization.
        /// </summary>
        public MarketConfiguration Configuration { get; internal set; }

        /// <summary>
        /// Server chunks
        /// </summary>
        public event EventHandler<StreamResponseChunkEventArgs> StreamedResponseChunkReceived;

        /// <summary>
        /// Not raised by any handler in this class; intraday history arrives through
        /// Min1ResponseReceived.
        /// </summary>
        public event EventHandler<IntradayResponseEventArgs> IntradayResponseReceived;

        /// <summary>
        /// Raised by the intraday handler with the per-market data, status updates and indicative
        /// price rows flattened into single lists.
        /// </summary>
        public event EventHandler<Min1ResponseEventArgs> Min1ResponseReceived;

        /// <summary>
        /// Connecting is set only while StartRealtimeStreamer opens the stream; the other handlers
        /// derive Connected or NotConnected from the worker's IsStreamingEnabled flag.
        /// </summary>
        public enum StreamingState
        {
            NotConnected,
            Connecting,
            Connected
        }

        /// <summary>
        /// Raised when the streaming start or stop requested (normal operation).
        /// </summary>
        public event EventHandler<EventArgs> StreamingStatusChanged;

        /// <summary>
        /// Streaming status
        /// </summary>
        public StreamingState StreamingStatus { get; private set; }

        /// <summary>
        /// Inits the orchestration and instantiates the required workers.
        /// </summary>
        private void InitStreaming()
        {
            this.StreamingStatus = StreamingState.NotConnected;
            this.streamingRetryTimer = new DispatcherTimer();
            // Three-second retry interval; the timer is started only by RetryStreaming.
            this.streamingRetryTimer.Interval = new TimeSpan(0, 0, 3);
            this.streamingRetryTimer.Tick += new EventHandler(StreamingRetryTimer_Tick);

            // Created with no message; StartRealtimeStreamer fills it in before the first
            // OpenStream call.
            this.streamer = new HttpStreamConnectionWorker(null);
            this.streamer.PostFailed += new EventHandler<ExceptionEventArgs>(Streaming_Failed);
            this.streamer.ResponseBlockReceived += new EventHandler<StreamResponseChunkEventArgs>(Streaming_ResponseBlockReceived);
        }

        /// <summary>
        /// Socket failure
        /// </summary>
        private void Streaming_Failed(object sender, ExceptionEventArgs e)
        {
            // The state follows the worker's own flag, since a failure does not necessarily mean
            // the stream has closed.
            this.StreamingStatus = this.streamer.IsStreamingEnabled ? StreamingState.Connected : StreamingState.NotConnected;

            // Session connection fails
            if (e.ExceptionInfo.InnerException != null && e.ExceptionInfo.InnerException is System.TimeoutException)
            {
                // Modify the connectivity state and notify the relevant parties.
                if (this.NetworkStatus == ConnectivityStatus.Connected)
                {
                    // Same timeout rule as General_PostFailed: only a timeout while Connected
                    // marks the server unavailable and suspends streaming.
                    this.NetworkStatus = ConnectivityStatus.ServerUnavailable;
                    SuspendStreaming();
                }
            }

            Logger.Instance.Log(string.Format("{0} Probléma: {1}", Model.Infrastructure.ModelResources.Logger_Group_Stream, e.ExceptionInfo.Message), Logger.LogType.Warning);

            // Every streaming failure starts the retry timer, which reloads intraday data and
            // reopens the stream until it reports Connected.
            this.RetryStreaming();
            this.OnStreamingStatusChanged();
        }

        /// <summary>
        /// Socket has data
        /// </summary>
        private void Streaming_ResponseBlockReceived(object sender, StreamResponseChunkEventArgs e)
        {
            // Each received block refreshes the state from the worker's flag.
            this.StreamingStatus = this.streamer.IsStreamingEnabled ? StreamingState.Connected : StreamingState.NotConnected;

            // A block not recognised as an error is forwarded as it is; otherwise it is reported
            // as an UnauthorizedAccessException containing the block.
            if (!this.IsStreamErrorMessage(new string[] { e.Chunk }))
            {
                this.OnStreamedResponseChunkReceived(e.Chunk);
            }
            else
            {
                this.OnCommunicationError(new UnauthorizedAccessException(string.Format(LegacyErrors.StreamingError, e.Chunk)));
            }
        }

        /// <summary>
        /// Gets the data that needs to be filled in on startup from the sreaming server and starts the real-time streaming.
        /// </summary>
        internal void GetIntradayData()
        {
            // Does nothing unless authorized; when not connected, a StreamMessage is queued so the
            // queue replay calls this method again.
            if (this.currentStatus == AuthorizationStatus.Authorized)
            {
                if (NetworkStatus == ConnectivityStatus.Connected)
                {
                    // If a stream is already open no request is made, so retry ticks and queue
                    // replays do not start a second stream.
                    if (this.streamer == null || !this.streamer.IsStreamingEnabled)
                    {
                        IntradayMessage message = new IntradayMessage { UserId = this.Credentials.UserId, Cookies = this.Credentials.Cookies, Cds = "1" };

                        var intradayWorker = new HttpConnectionWorker(message);
                        intradayWorker.ResponseReceived += this.Intraday_ResponseReceived;
                        intradayWorker.PostFailed += this.General_PostFailed;

                        // The realtime stream opens only after this reply, in
                        // Intraday_ResponseReceived.
                        intradayWorker.Post();
                    }
                }
                else
                {
                    Enqueue(new StreamMessage(this.Configuration));
                }
            }
        }

        private void OnStreamingStatusChanged()
        {
            if (this.StreamingStatusChanged != null)
            {
                this.StreamingStatusChanged.Invoke(this, new EventArgs());
            }
        }

        private void Intraday_ResponseReceived(object sender, ResponseEventArgs e)
        {
            string[] intradayTrades = e.Response;

            if (intradayTrades.Length > 0)
            {
                if (!BaseResponse.IsErrorMessage(intradayTrades))
                {
                    var xml = Intraday1MinResponse.Deserialize(intradayTrades);
                    // Each market in the reply that exists in the current Configuration gets its
                    // position from the reply; markets missing from the configuration are skipped.
                    foreach (var item in xml.Datas)
                    {
                        MarketConfiguration.MarketDefinition definition = this.Configuration.TryGetDefinition(item.Key);

                        if (definition != null)
                        {
                            definition.Position = xml.Positions[definition.Code];
                        }
                    }

                    // NOTE: Ordering disrupted here!
                    var datas = new List<Min1Data>();
                    // Data, updates and indicative rows are flattened market by market in
                    // dictionary enumeration order.
                    foreach (var d in xml.Datas.Values)
                    {
                        datas.AddRange(d);
                    }

                    var updates = new List<TickerStatusUpdate>();
                    foreach (var u in xml.TickerStatusUpdates.Values)
                    {
                        updates.AddRange(u);
                    }

                    var indicativePriceRows = new List<IndicativePriceRow>();
                    foreach (var r in xml.IndicativePriceRows.Values)
                    {
                        indicativePriceRows.AddRange(r);
                    }

                    // History is delivered to subscribers before the realtime stream is opened
                    // below.
                    this.OnMin1ResponseReceived(datas, updates, indicativePriceRows);
                }
                else
                {
                    // An error reply throws, so the realtime streamer is not started on this path.
                    throw new Exception(string.Format(LegacyErrors.StreamingError, e.Response[0]));
                }
            }

            // Also reached for an empty reply, so streaming starts even without intraday history.
            this.StartRealtimeStreamer();
        }

        /// <summary>
        /// Inits and starts the realtime streaming of data.
        /// </summary>
        private void StartRealtimeStreamer()
        {
            // Connecting is visible only for the duration of the OpenStream call below.
            this.StreamingStatus = StreamingState.Connecting;

            // The existing stream message is reused; only a first start creates one from the
            // current Configuration.
            var message = this.streamer.Message;

            if (message == null)
            {
                message = new StreamMessage(this.Configuration);
            }

            // Credentials are refreshed on every start so a reopened stream uses cookies from the
            // latest login.
            message.Cookies = this.Credentials.Cookies;
            message.UserId = this.Credentials.UserId;

            this.streamer.Message = message;

            streamer.OpenStream();

            // The result of OpenStream is read back from the worker's flag and announced to
            // subscribers.
            this.StreamingStatus = this.streamer.IsStreamingEnabled ? StreamingState.Connected : StreamingState.NotConnected;

            this.OnStreamingStatusChanged();
        }

        private void Streamer_ConnectionChanged(object sender, SocketStreamWorker.CommunicationActor e, bool state, Exception ex)
        {
            this.StreamingStatus = state ? StreamingState.Connected : StreamingState.NotConnected;
            this.OnStreamingStatusChanged();

            if (ex != null)
            {
                Logger.Instance.Log(string.Format("{0} Probléma: {1} - {2}", Model.Infrastructure.ModelResources.Logger_Group_Stream, e.ToString(), ex.Message), Logger.LogType.Warning);
            }
            if (e == SocketStreamWorker.CommunicationActor.Server && state == false)
            {
                this.RetryStreaming();
            }
        }

        private void Streamer_ResponseBlockReceived(object sender, StreamResponseChunkEventArgs e)
        {
            this.StreamingStatus = StreamingState.Connected;

            if (!this.IsStreamErrorMessage(new string[] { e.Chunk }))
            {
                this.OnStreamedResponseChunkReceived(e.Chunk);
            }
            else
            {
                this.OnCommunicationError(new UnauthorizedAccessException(string.Format(LegacyErrors.StreamingError, e.Chunk)));
            }
        }

        /// <summary>
        /// Stops/terminates the current streaming communication.
        /// </summary>
        internal void StopStreaming()
        {
            // A call while no stream is open is a no-op and raises no event.
            if (this.streamer.IsStreamingEnabled)
            {
                this.streamer.CloseStream();

                this.StreamingStatus = this.streamer.IsStreamingEnabled ? StreamingState.Connected : StreamingState.NotConnected;
                this.OnStreamingStatusChanged();
            }
        }

        private void SuspendStreaming()
        {
            // A StreamMessage is queued only when a stream was actually open, so replaying the
            // queue restores only what was running.
            if (this.streamer.IsStreamingEnabled)
            {
                this.StopStreaming();
                this.Enqueue(new StreamMessage(this.Configuration));
            }
        }

        /// <summary>
        /// Raised once the streaming needs to be retrayed.
        /// </summary>
        private void StreamingRetryTimer_Tick(object sender, EventArgs e)
        {
            // While Disconnected the ticks do nothing but the timer keeps running.
            if (this.connectivityStatus != ConnectivityStatus.Disconnected)
            {
                // NotConnected triggers a new intraday load and stream start; Connected stops the
                // timer; Connecting leaves it running for the next tick.
                if (this.StreamingStatus == StreamingState.NotConnected)
                {
                    Logger.Instance.Log(Model.Infrastructure.ModelResources.Logger_Group_Stream + " Újracsatlakozási kísérlet.", Logger.LogType.Information);
                    this.GetIntradayData();
                }
                else
                {
                    if (this.StreamingStatus == StreamingState.Connected)
                    {
                        this.streamingRetryTimer.Stop();
                    }
                }
            }
        }

        internal void RetryStreaming()
        {
            // Guarded so repeated failures do not restart the timer and push the next retry back.
            if (!this.streamingRetryTimer.IsEnabled)
            {
                this.streamingRetryTimer.Start();
            }
        }

        /// <summary>
        /// Checks if the given message is an error message.
        /// </summary>
        private bool IsStreamErrorMessage(string[] result)
        {
            // Only arrays with at least two entries are examined; the first entry is compared with
            // the server message prefix followed by the close marker, both upper-cased so case is
            // ignored.
            if (result.Length > 1)
            {
                if (result[0].ToUpper().StartsWith(string.Format("{0}{1}", LegacyConstants.StreamData_ServerMessagePrefix, LegacyConstants.StreamData_Close).ToUpper()))
                {
                    return true;
                }
            }

            return false;
        }

        private void OnStreamedResponseChunkReceived(string response)
        {
            if (this.StreamedResponseChunkReceived != null)
            {
                this.StreamedResponseChunkReceived.Invoke(this, new StreamResponseChunkEventArgs(response));
            }
        }

        private void OnIntradayResponseReceived(List<TradeRow> trades, List<TickerStatusUpdate> updates)
        {
            if (this.IntradayResponseReceived != null)
            {
                this.IntradayResponseReceived.Invoke(this, new IntradayResponseEventArgs(trades, updates));
            }
        }

        private void OnMin1ResponseReceived(List<Min1Data> datas, List<TickerStatusUpdate> updates, List<IndicativePriceRow> indicativePriceRows)
        {
            if (this.Min1ResponseReceived != null)
            {
                this.Min1ResponseReceived.Invoke(this, new Min1ResponseEventArgs(datas, updates, indicativePriceRows));
            }
        }
        #endregion Streaming

        #region Mail
        /// <summary>
        /// Raised once the mail was sended to the host(s).
        /// </summary>
        public event EventHandler<EventArgs> MarkerMailSended;

        /// <summary>
        /// Send the mail to the host(s).
        /// </summary>
        /// <param name="address">The destination mail address.</param>
        /// <param name="subject">The subject of the mail.</param>
        /// <param name="body">The text of the mail.</param>
        public void MarkerMailSend(string address, string subject, string body)
        {
            if (this.Credentials == null)
            {
                this.OnCommunicationError(new NullReferenceException(LegacyErrors.NullCredentials));
                return;
            }

            if (Status == AuthorizationStatus.Authorized)
            {
                // Carries the address, subject and body along with the session credentials.
                MarkerMailMessage message = new MarkerMailMessage { UserId = this.Credentials.UserId, Cookies = this.Credentials.Cookies, Address = address,
                    Subject = subject, Body = body };

                if (NetworkStatus == ConnectivityStatus.Connected)
                {
                    HttpConnectionWorker mailWorker = new HttpConnectionWorker(message);
                    mailWorker.ResponseReceived += MarkerMail_ResponseReceived;
                    mailWorker.PostFailed += General_PostFailed;
                    mailWorker.Post();
                }
                else
                {
                    // Queued without a callback; replay calls MarkerMailSend with the stored
                    // address, subject and body.
                    this.Enqueue(message);
                }
            }
            else
            {
                OnCommunicationError(new InvalidOperationException(string.Format(LegacyErrors.InvalidStatus, LegacyConstants.MessagingLoginRequest, Status)));
            }
        }

        private void MarkerMail_ResponseReceived(object sender, ResponseEventArgs e)
        {
            string[] received = e.Response;

            if (received.Length > 0)
            {
                if (!BaseResponse.IsErrorMessage(received))
                {
                    MarkerMailResponse response = MarkerMailResponse.Deserialize(received);
                    // A reply with Succeeded false raises neither MarkerMailSended nor
                    // CommunicationError.
                    if (response.Succeeded)
                    {
                        OnMarkerMailSended();
                    }
                }
                else
                {
                    // Error replies are reported with their first line only.
                    OnCommunicationError(new Exception(string.Format(LegacyErrors.GenericLegacyCommunicationException, e.Response[0])));
                }
            }
        }

        private void OnMarkerMailSended()
        {
            if (MarkerMailSended != null)
            {
                MarkerMailSended.Invoke(this, new EventArgs());
            }
        }
        #endregion Mail
    }
}
