/*
 * Runs the login dialog's state: it holds the credentials being entered, sends them to the shared
 * User instance, and turns the user's status and error events back into bindable properties.
 * Proceed and TestLogin start a login, and the result arrives later through StatusChanged or
 * ErrorReported, both of which clear IsBusy. An account-in-use error starts a one-second
 * DispatcherTimer that counts down and then calls Proceed again by itself. TriggerClose ends the
 * flow by stopping that timer and setting IsLoggedIn from the user's authorization. Error and
 * HasError are kept in step, so setting the message is enough to show or hide it.
 */
namespace Markers.ViewModel
{
    using Markers.Communication;
    using System;
    using System.Collections.Generic;
    using System.Windows.Threading;
    using Markers.ViewModel.Infrastructure.Resources;
    using Communication.Infrastructure.Resources;
    using Model;
    using Markers.Model;

    public class LoginViewModel : MarkersViewModel
    {
        #region Fields

        /// <summary>
        /// Cached copy of the communication manager's port; the StreamerPort getter refreshes it on
        /// every read, so the setter compares against the last value read or written.
        /// </summary>
        private int streamerPort;

        private List<int> proxyPortList;

        /// <summary>
        /// Seconds left before the automatic retry; InitializeAutoReconnect resets it, and
        /// Reconnecting_Tick decrements it.
        /// </summary>
        protected int autoReconnectCountdown;

        [Obsolete]
        private const int SUBSCRIPTION_REMINDER_DAYS = 10;

        [Obsolete]
        private const int AUTOCONNECT_PERIOD = 30;

        protected string accountName;
        protected string password;
        protected bool isSubscriptionEnds;
        protected int subscriptionEndsIn;
        protected bool isAccountInfoValidated;
        /// <summary>
        /// Stays null until TriggerClose first runs, so that first call always raises a change,
        /// whether to true or false.
        /// </summary>
        protected bool? isLoggedIn;
        protected bool isBusy;
        protected string error;
        protected bool hasError;
        protected User user;
        protected bool rememberMe;
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread that created it, so the tick
        /// handler can set bound properties such as Error directly.
        /// </summary>
        protected DispatcherTimer reConnectWorker = new DispatcherTimer();

        #endregion

        #region Constructors

        /// <summary>
        /// Loads any stored credentials and RememberMe flag from User.Instance and validates them
        /// at once, so the login button state is right before the user types anything.
        /// </summary>
        public LoginViewModel()
        {
            BusyIndicatorContent = UIMessages.IndicatorMessage_Login;
            // In the designer no User instance is fetched and no events are hooked, so user stays
            // null there and the login methods cannot be used.
            if (!IsInDesignMode)
            {                
                user = User.Instance;

                accountName = user.UserName;
                password = user.Password;
                BusyIndicatorContent = UIMessages.IndicatorMessage_Login;
                ValidateLoginData();
                rememberMe = user.RememberMe;
                user.StatusChanged += StatusChanged;
                ErrorDataProvider.Instance.ErrorReported += ErrorReported;
            }
            // Offers three port choices in a fixed order: default, alternate, then the 8080
            // alternate. The constants are converted with Convert.ToInt32, which throws a
            // FormatException if one is not numeric.
            ProxyPortList = new List<int>() {Convert.ToInt32(LegacyConstants.DefaultStreamerPort), Convert.ToInt32(LegacyConstants.AlternateStreamerPort), Convert.ToInt32(LegacyConstants.AlternateStreamerPort8080) };
        }

        /// <summary>
        /// Only account-related errors are handled here; other error types reported to the shared
        /// provider leave this dialog unchanged.
        /// </summary>
        void ErrorReported(object sender, ErrorEventArgs e)
        {
            if(e.Type == ErrorType.AccountRelated)
            {
                IsBusy = false;
                // An account-in-use error is not shown as a plain error; instead it starts the
                // countdown, whose ticks write a status message into Error.
                if(e.Exception.Message == LegacyErrors.AccountAlreadyInUse)
                {
                    InitializeAutoReconnect();
                }
                else
                {
                    Error = e.Exception.Message;
                }
            }
        }

        /// <summary>
        /// Every call resets the count to 30, including a repeat call while the timer is already
        /// running; that case only restarts the countdown and does not attach a second Tick
        /// handler.
        /// </summary>
        private void InitializeAutoReconnect()
        {
            autoReconnectCountdown = AUTOCONNECT_PERIOD;
            if (!reConnectWorker.IsEnabled)
            {
                reConnectWorker.Tick += Reconnecting_Tick;
                reConnectWorker.Interval = new TimeSpan(0, 0, 1);
                reConnectWorker.Start();
            }
        }

        void Reconnecting_Tick(object sender, EventArgs e)
        {
            // The count is decremented before the test, so Proceed runs on the 30th one-second
            // tick after the last reset. The timer stops when the retry runs, or earlier when
            // TriggerClose or an authorized status stops it.
            if (--autoReconnectCountdown  == 0)
            {
                reConnectWorker.Stop();
                // The handler is detached here so that the next InitializeAutoReconnect, which
                // finds the timer stopped, attaches exactly one handler again.
                reConnectWorker.Tick -= Reconnecting_Tick;
                Proceed();
            }
            else
            {
                // For example, after the first tick the count is 29, and
                // AutomatedReconnectionStatus is formatted with 29.
                Error = String.Format(UIMessages.AutomatedReconnectionStatus, autoReconnectCountdown);
            }
        }

        /// <summary>
        /// Any status change ends the busy state. Only an authorized status goes further: it stops
        /// the retry timer and decides between showing a subscription warning and closing.
        /// </summary>
        void StatusChanged(object sender, EventArgs e)
        {
            IsBusy = false;
            if (user.IsAuthorized)
            {
                if(reConnectWorker.IsEnabled)
                {
                    reConnectWorker.Stop();
                }
                // Detached once authorized, so later status changes of the shared User no longer
                // reach this dialog.
                user.StatusChanged -= StatusChanged;
                // The threshold is inclusive: 11 days left gives no warning, while 10 days or
                // fewer sets IsSubscriptionEnds.
                if (user.SubscriptionEndsIn > SUBSCRIPTION_REMINDER_DAYS)
                {
                    IsSubscriptionEnds = false;
                }
                else
                {
                    IsSubscriptionEnds = true;
                }
                // Trial accounts never get the warning. When the warning is shown, the dialog
                // stays open, and a later Proceed or TestLogin call sees the user as authorized
                // and goes to TriggerClose.
                if (!user.IsTrialAccount && isSubscriptionEnds)
                {
                    SubscriptionEndsIn = user.SubscriptionEndsIn;
                    Error = string.Format(UIMessages.SubscriptionEndWarning, SubscriptionEndsIn);
                }
                else
                {
                    TriggerClose();
                }          

                var configuration = CommunicationManager.Instance.Configuration;
            }
        }

        #endregion

        #region Properties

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
                    ValidateLoginData();
                    OnPropertyChanged("AccountName");
                }
            }
        }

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
                    ValidateLoginData();
                    OnPropertyChanged("Password");
                }
            }
        }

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
                    OnPropertyChanged("IsSubscriptionEnds");
                }
            }
        }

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
                    OnPropertyChanged("SubscriptionEndsIn");
                }
            }
        }

        public bool IsAccountInfoValidated
        {
            get
            {
                return isAccountInfoValidated;
            }
            set
            {
                if (isAccountInfoValidated != value)
                {
                    isAccountInfoValidated = value;
                    OnPropertyChanged("IsAccountInfoValidated");
                }
            }
        }

        public bool? IsLoggedIn
        {
            get
            {
                return isLoggedIn;
            }
            set
            {
                if (isLoggedIn != value)
                {
                    isLoggedIn = value;
                    OnPropertyChanged("IsLoggedIn");
                }
            }
        }

        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy != value)
                {
                    isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public string Error
        {
            get
            {
                return error;
            }
            set
            {
                if (error != value)
                {
                    error = value;
                    OnPropertyChanged("Error");
                    // Only the empty string clears HasError; any other value assigned here sets
                    // it, so CloseError is the way to hide the message.
                    HasError = error == string.Empty ? false : true;
                }
            }
        }

        public bool HasError
        {
            get
            {
                return hasError;
            }
            set
            {
                if (hasError != value)
                {
                    hasError = value;
                    OnPropertyChanged("HasError");
                }
            }
        }

        /// <summary>
        /// Reads the port live from CommunicationManager instead of keeping its own value, and the
        /// setter writes straight through to it.
        /// </summary>
        public int StreamerPort
        {
            get             
            {
                streamerPort = CommunicationManager.Instance.StreamerPort;
                return streamerPort;
            }
            set
            {
                if (streamerPort != value)
                {
                    streamerPort = value;
                    CommunicationManager.Instance.StreamerPort = value;
                    OnPropertyChanged("StreamerPort");
                }
            }
        }

        public bool RememberMe 
        {
            get
            {
                return rememberMe;
            }
            set
            {
                if(rememberMe != value)
                {
                    rememberMe = value;
                    OnPropertyChanged("RememberMe");
                }
            }
        }

        public List<int> ProxyPortList
        {
            get
            {
                return proxyPortList;
            }
            set
            {
                if (proxyPortList != value)
                {
                    proxyPortList = value;
                    OnPropertyChanged("ProxyPortList");
                }
            }
        }


        #endregion

        /// <summary>
        /// Both fields must be non-null here. If either the name or the password is empty, the
        /// result is false.
        /// </summary>
        protected void ValidateLoginData()
        {
            IsAccountInfoValidated = accountName.Length == 0 ? false : password.Length == 0 ? false : true;
        }

        #region Public methods

        /// <summary>
        /// Copies the entered name, password and RememberMe onto the shared user before calling
        /// Login, because Login works from the user's own fields. If the user is already
        /// authorized, no new login is started.
        /// </summary>
        public void Proceed(int partnerCode)
        {
            if (!user.IsAuthorized)
            {                
                user.Password = Password;
                user.UserName = AccountName;
                user.RememberMe = RememberMe;
                IsBusy = true;
                user.Login(partnerCode);        
            }
            else
            {
                TriggerClose();
            }              
        }

        /// <summary>
        /// Logs in with partner code 0; the reconnect countdown uses this overload.
        /// </summary>
        public void Proceed()
        {
            Proceed(0);
        }

        /// <summary>
        /// Stops any pending reconnect first, so a retry cannot fire after the dialog has reported
        /// its outcome.
        /// </summary>
        public void TriggerClose()
        {
            if(reConnectWorker.IsEnabled)
            {
                reConnectWorker.Stop();
            }
            IsLoggedIn = user.IsAuthorized ? true : false;
        }

        /// <summary>
        /// Logs in with the trial name and password from UIMessages instead of the entered fields,
        /// which stay as they are; only RememberMe is taken from the dialog.
        /// </summary>
        public void TestLogin()
        {
            if (!user.IsAuthorized)
            {
                user.Password = UIMessages.TrialPassword;
                user.UserName = UIMessages.TrialAccountName;
                user.RememberMe = RememberMe;
                IsBusy = true;
                user.Login(0);
            }
            else
            {
                TriggerClose();
            }           
        }

        /// <summary>
        /// Assigning the empty string goes through the Error setter, which also resets HasError to
        /// false.
        /// </summary>
        public void CloseError()
        {
            if (Error != string.Empty)
            {
                Error = string.Empty;
            }
        }

        #endregion
        
    }
}
