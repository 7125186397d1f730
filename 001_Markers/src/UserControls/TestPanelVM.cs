/*
 * Holds the state and commands of a test panel that drives the shared CommunicationManager and
 * User instances. Form properties hold credentials, an instrument, an interval, a date range and
 * paging values; the command methods build request messages from them and send them through
 * Communicate, whose callback and whose error path both write to RawResponse. The constructor
 * copies the default credentials into User, subscribes to status, authorization and stream events,
 * and starts a one-second timer that polls the request queue length. Streamed chunks go both into
 * RawResponse and into an accumulated text that feeds the row count and the stream copy.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using Markers.Base;
using Markers.Communication;
using Markers.Communication.Infrastructure;
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;
using Markers.Model;
using Markers.ViewModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace Markers.UserControls
{ 
    public class TestPanelVM : Notifier
    {
        /// <summary>
        /// Joined with an Interval member name to build a resource key, "Interval_" followed by
        /// that name, which is looked up in LegacyConstants.
        /// </summary>
        const string INTERVAL_FORMAT = "Interval_{0}";

        #region Properties 

        /// <summary>
        /// Shared singleton instances; the constructor subscribes this view model to their events.
        /// </summary>
        protected CommunicationManager communicationManager = CommunicationManager.Instance;
        protected User currentUser = User.Instance;
        /// <summary>
        /// Made when the object is built, so it ticks on the dispatcher of the thread that
        /// constructs this view model.
        /// </summary>
        protected DispatcherTimer queueUpdateTimer = new DispatcherTimer();

        /// <summary>
        /// A point in time split into a date and separate hour, minute and second parts that a form
        /// can bind to one by one.
        /// </summary>
        public class DateTimeVM : Notifier
        {
            protected DateTime dateTime;
            public DateTime DateTime
            {
                get
                {
                    return dateTime;
                }
                set
                {
                    if (dateTime != value)
                    {
                        dateTime = value;
                        this.OnPropertyChanged("DateTime");
                    }
                }
            }


            protected int hours;
            public int Hours
            {
                get
                {
                    return hours;
                }
                set
                {
                    if (hours != value)
                    {
                        hours = value;
                        this.OnPropertyChanged("Hours");
                    }
                }
            }


            protected int minutes;
            public int Minutes
            {
                get
                {
                    return minutes;
                }
                set
                {
                    if (minutes != value)
                    {
                        minutes = value;
                        this.OnPropertyChanged("Minutes");
                    }
                }
            }


            protected int seconds;
            public int Seconds
            {
                get
                {
                    return seconds;
                }
                set
                {
                    if (seconds != value)
                    {
                        seconds = value;
                        this.OnPropertyChanged("Seconds");
                    }
                }
            }

            /// <summary>
            /// Computed on each read by adding the parts to DateTime with no range checks, so Hours
            /// 25 lands one hour into the next day; the default start value gives 21 days before
            /// today at 11:13:50.
            /// </summary>
            public DateTime DateAndTime
            {
                get
                {
                    
                    var temp = this.DateTime;
                    temp = temp.AddHours(this.Hours);
                    temp = temp.AddMinutes(this.Minutes);
                    temp = temp.AddSeconds(this.Seconds);
                    return temp;
                }

            }
         
            /// <summary>
            /// Sets the fields directly, so building the object raises no PropertyChanged.
            /// </summary>
            public DateTimeVM(DateTime dt, int hours, int minutes, int seconds) : base()
            {
                dateTime = dt;
                this.minutes = minutes;
                this.seconds = seconds;
                this.hours = hours;
            }
        }
              
        protected bool showDetails = false;
        public bool ShowDetails
        {
            get
            {
                return showDetails;
            }
            set
            {
                if (showDetails != value)
                {
                    showDetails = value;
                    this.OnPropertyChanged("ShowDetails");
                }
            }
        }

        /// <summary>
        /// Copied into the shared User by the constructor and again by Login.
        /// </summary>
        protected string accountName = "demo_account2";
        public string AccountName
        {
            get
            {
                return accountName;
            }
            set
            {
                if (accountName != value)
                {
                    accountName = value;
                    this.OnPropertyChanged("AccountName");
                }
            }
        }

        protected string password = "PASSWORD_PLACEHOLDER";
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                if (password != value)
                {
                    password = value;
                    this.OnPropertyChanged("Password");
                }
            }
        }
              
        protected bool isAuthenticated;
        public bool IsAuthenticated
        {
            get
            {
                return isAuthenticated;
            }
            set
            {
                if (isAuthenticated != value)
                {
                    isAuthenticated = value;
                    this.OnPropertyChanged("IsAuthenticated");
                }
            }
        }

        protected AuthorizationStatus userStatus;
        public AuthorizationStatus UserStatus
        {
            get
            {
                return userStatus;
            }
            set
            {
                if (userStatus != value)
                {
                    userStatus = value;
                    this.OnPropertyChanged("UserStatus");
                }
            }
        }

        protected ConnectivityStatus networkStatus;
        public ConnectivityStatus NetworkStatus
        {
            get
            {
                return networkStatus;
            }
            set
            {
                if (networkStatus != value)
                {
                    networkStatus = value;
                    this.OnPropertyChanged("NetworkStatus");
                }
            }
        }

        protected bool isSubscriptionEnds;
        public bool IsSubscriptionEnds
        {
            get
            {
                return isSubscriptionEnds;
            }
            set
            {
                if (isSubscriptionEnds != value)
                {
                    isSubscriptionEnds = value;
                    this.OnPropertyChanged("IsSubscriptionEnds");
                }
            }
        }

        protected int subscriptionEndsIn;
        public int SubscriptionEndsIn
        {
            get
            {
                return subscriptionEndsIn;
            }
            set
            {
                if (subscriptionEndsIn != value)
                {
                    subscriptionEndsIn = value;
                    this.OnPropertyChanged("SubscriptionEndsIn");
                }
            }
        }

        protected int instrumentId = 66;
        public int InstrumentId
        {
            get
            {
                return instrumentId;
            }
            set
            {
                if (instrumentId != value)
                {
                    instrumentId = value;
                    this.OnPropertyChanged("InstrumentId");
                }
            }
        }

        /// <summary>
        /// Its enum member name selects the interval string sent with both GetData requests.
        /// </summary>
        protected Interval interval;
        public Interval SelectedInterval
        {
            get
            {
                return interval;
            }
            set
            {
                if (interval != value)
                {
                    interval = value;
                    this.OnPropertyChanged("SelectedInterval");
                }
            }
        }

        /// <summary>
        /// Every member of Interval for a selection list; each read builds a new array.
        /// </summary>
        public Array Intervals
        {
            get
            {
                return Enum.GetValues(typeof(Interval));
            }
        }

        /// <summary>
        /// The default range runs from 21 days before today at 11:13:50 to 7 days before today at
        /// 22:02:38.
        /// </summary>
        protected DateTimeVM from = new DateTimeVM(DateTime.Today.AddDays(-21), 11, 13, 50);
        public DateTimeVM GetDataFrom
        {
            get
            {
                return from;
            }
            set
            {
                if (from != value)
                {
                    from = value;
                    this.OnPropertyChanged("GetDataFrom");
                }
            }
        }

        protected DateTimeVM to = new DateTimeVM(DateTime.Today.AddDays(-7), 22, 2, 38);
        public DateTimeVM GetDataTo
        {
            get
            {
                return to;
            }
            set
            {
                if (to != value)
                {
                    to = value;
                    this.OnPropertyChanged("GetDataTo");
                }
            }
        }

        /// <summary>
        /// Start and Limit are passed unchanged to GetDataByAmountMessage.
        /// </summary>
        protected int start = 10;
        public int Start
        {
            get
            {
                return start;
            }
            set
            {
                if (start != value)
                {
                    start = value;
                    this.OnPropertyChanged("Start");
                }
            }
        }

        protected int limit = 194;
        public int Limit
        {
            get
            {
                return limit;
            }
            set
            {
                if (limit != value)
                {
                    limit = value;
                    this.OnPropertyChanged("Limit");
                }
            }
        }

        /// <summary>
        /// The number of '\n'-separated pieces in the streamed text, updated with each chunk.
        /// </summary>
        protected int dataRows;
        public int DataRows
        {
            get
            {
                return dataRows;
            }
            set
            {
                if (dataRows != value)
                {
                    dataRows = value;
                    this.OnPropertyChanged("DataRows");
                }
            }
        }

        /// <summary>
        /// Refreshed by the timer, not by any event from the manager.
        /// </summary>
        protected int queued;
        public int QueuedCount
        {
            get
            {
                return queued;
            }
            set
            {
                if (queued != value)
                {
                    queued = value;
                    this.OnPropertyChanged("QueuedCount");
                }
            }
        }

        /// <summary>
        /// The lines shown to the user. Most handlers replace the whole collection, which raises
        /// PropertyChanged; streaming adds to the current collection, which raises only
        /// CollectionChanged.
        /// </summary>
        protected ObservableCollection<string> rawResponse = new ObservableCollection<string>();
        public ObservableCollection<string> RawResponse
        {
            get
            {
                return rawResponse;
            }
            set
            {
                if (rawResponse != value)
                {
                    rawResponse = value;
                    this.OnPropertyChanged("RawResponse");
                }
            }
        }
        
        #endregion


        public TestPanelVM() : base()
        {
            // Gives the shared User the default credentials before any login.
            currentUser.Password = password;
            currentUser.UserName = accountName;

            currentUser.StatusChanged += currentUser_StatusChanged;

            communicationManager.NetworkStatusChanged += communicationManager_NetworkStatusChanged;

            communicationManager.StreamedResponseChunkReceived += communicationManager_StreamedResponseChunkReceived;


            communicationManager.AuthorizationStatusChanged += communicationManager_AuthorizationStatusChanged;

            // Polls QueueCount every second; QueuedCount raises PropertyChanged only when the
            // value changes.
            queueUpdateTimer.Tick += (sender, e) =>
            {
                QueuedCount = communicationManager.QueueCount;
            };
            queueUpdateTimer.Interval = TimeSpan.FromSeconds(1);
            queueUpdateTimer.Start();
        }

        public void ToggleDetails()
        {
            this.ShowDetails = !this.ShowDetails;
        }

        /// <summary>
        /// Copies the current form values into User first, so edits made after construction are the
        /// ones used; an exception from Login is shown in RawResponse instead of being passed on.
        /// </summary>
        public void Login()
        {
            currentUser.Password = Password;
            currentUser.UserName = AccountName;
            this.EncapsulateAction(() => currentUser.Login());
        }

        public void Logout()
        {
            // Runs through EncapsulateAction so that a failure shows up in RawResponse.
            this.EncapsulateAction(() => currentUser.Logout());
        }

        /// <summary>
        /// Sends the request and, when the manager calls back, replaces RawResponse with a
        /// collection built from the response lines. An exception thrown by the RequestData call
        /// itself is shown as two lines: a fixed header and the message.
        /// </summary>
        private void Communicate(BaseRequest request)
        {
            try
            {
                 communicationManager.RequestData(request, e =>
                 {
                     RawResponse = new ObservableCollection<string>(e.Response);
                 });
            }
            catch (Exception e)
            {
                RawResponse = new ObservableCollection<string>() { "Kivétel történt:", e.Message };
            }
        }

        public void GetTickerList()
        {
            Communicate(new TickerListMessage());
        }

        public void GetBest5()
        {
        }

        public void GetBETTable()
        {
        }

        public void GetDataDateTime()
        {
            // Both bounds come from DateAndTime, so the hour, minute and second fields are
            // included; ResourceManager.GetString returns null when the interval key is missing.
            Communicate(new GetDataMessage() { InstrumentId = this.InstrumentId, From = GetDataFrom.DateAndTime, To = GetDataTo.DateAndTime, Interval = LegacyConstants.ResourceManager.GetString(String.Format(INTERVAL_FORMAT, this.SelectedInterval.ToString())) });                  
        }

        public void GetDataAmount()
        {
            Communicate(new GetDataByAmountMessage() { InstrumentId = this.InstrumentId, Limit = Limit, Start = Start, Interval = LegacyConstants.ResourceManager.GetString(String.Format(INTERVAL_FORMAT, this.SelectedInterval.ToString())) });
        }

        /// <summary>
        /// Collects every streamed chunk for DataRows and CopyStreamToClipboard; StartStreaming
        /// clears RawResponse but leaves this text unchanged.
        /// </summary>
        private string fullTraffic = string.Empty;
        public void StartStreaming()
        {
            RawResponse = new ObservableCollection<string>();
            communicationManager.GetIntradayData();
        }

        

        public void StopStreaming()
        {
            communicationManager.StopStreaming();
        }

        /// <summary>
        /// Joins the displayed lines, each followed by Environment.NewLine, and puts the result on
        /// the clipboard as text.
        /// </summary>
        public void CopyToClipboard()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var item in rawResponse)
            {
                sb.AppendLine(item);
            }

            Clipboard.SetData(DataFormats.Text, sb.ToString());
        }

        /// <summary>
        /// Rebuilds the accumulated stream with AppendLine for each '\n' piece, so breaks become
        /// Environment.NewLine; a trailing '\n' adds one empty line, and a '\r' before a '\n' stays
        /// at the end of its line.
        /// </summary>
        public void CopyStreamToClipboard()
        {
            StringBuilder sb = new StringBuilder();

            var rows = fullTraffic.Split('\n');

            foreach (var item in rows)
            {
                sb.AppendLine(item);
            }

            Clipboard.SetData(DataFormats.Text, sb.ToString());
        }

        /// <summary>
        /// Runs the action and turns any exception into the same header-and-message lines that
        /// Communicate uses.
        /// </summary>
        private void EncapsulateAction(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception e)
            {
                RawResponse = new ObservableCollection<string>() { "Kivétel történt:", e.Message };
            }
        }

        void communicationManager_AuthorizationStatusChanged(object sender, AuthorizationStatusChangeEventArgs e)
        {
            // Shows the raw data of the authorization response in place of whatever was listed.
            RawResponse = new ObservableCollection<string>(e.Response.RawData);
        }

        void communicationManager_StreamedResponseChunkReceived(object sender, StreamResponseChunkEventArgs e)
        {
            // The whole text is split again on each chunk, and DataRows counts pieces, not
            // newlines: after the chunks "a\nb" and "\n" the text "a\nb\n" gives 3.
            fullTraffic += e.Chunk;
            DataRows = fullTraffic.Split('\n').Length;
            RawResponse.Add(e.Chunk);
        }

        void communicationManager_NetworkStatusChanged(object sender, EventArgs e)
        {
            // Reads the status back from the manager, not from the event arguments.
            NetworkStatus = communicationManager.NetworkStatus;
        }

        /// <summary>
        /// Mirrors the User state. Only while authorized are the subscription fields read from
        /// User, and IsSubscriptionEnds is set at 10 or fewer, so 10 gives true and 11 gives false;
        /// otherwise they reset to false and 0.
        /// </summary>
        void currentUser_StatusChanged(object sender, EventArgs e)
        {
            IsAuthenticated = currentUser.IsAuthorized;
            UserStatus = currentUser.CurrentAuthorizationStatus;
            if (IsAuthenticated)
            {
                IsSubscriptionEnds = currentUser.SubscriptionEndsIn <= 10;
                SubscriptionEndsIn = currentUser.SubscriptionEndsIn;
            } else
            {
                IsSubscriptionEnds = false;
                SubscriptionEndsIn = 0;
            }

        }
    }
}
