/*
 * Connectivity view model that exposes account, network, server and streaming state as bindable
 * properties for the connectivity panel. The constructor subscribes to three events of the shared
 * CommunicationManager instance, and each handler turns the manager's new status into property
 * values. Every setter raises PropertyChanged only when the value actually differs.
 * ToggleStreaming asks DataStore to start or stop streaming. A pending flag blocks further toggles
 * until StreamingStatusChanged reports a new state.
 */
using System;
using System.Windows;
using System.ComponentModel;

using Markers.Communication;
using Markers.Communication.Infrastructure.Messages;
using Markers.View;
using Markers.ViewModel.Infrastructure.Resources;

namespace Markers.ViewModel
{
    public class ConnectivityPanelViewModel : INotifyPropertyChanged
    {
        #region Private properties

        /// <summary>
        /// The shared CommunicationManager instance, captured once in the constructor. Both the
        /// event subscriptions and the status reads in the handlers go through it.
        /// </summary>
        private CommunicationManager commManager;

        /// <summary>
        /// Set by ToggleStreaming and cleared by the next StreamingStatusChanged event, whatever
        /// state that event reports.
        /// </summary>
        private bool pendingStreamingStatusChange;

        #endregion

        #region Public properties

        /// <summary>
        /// Starts as the unauthenticated name and goes back to it when authorization is lost.
        /// </summary>
        private string accountName = UIMessages.UnauthenticatedName;
        public string AccountName
        {
            get { return accountName; }
            set
            {
                // The equality check means setting the same value twice raises no second
                // PropertyChanged.
                if (accountName != value)
                {
                    accountName = value;
                    OnPropertyChanged("AccountName");
                }
            }
        }

        private bool isAuthenticated;
        public bool IsAuthenticated
        {
            get { return isAuthenticated; }
            set
            {
                if (isAuthenticated != value)
                {
                    isAuthenticated = value;
                    OnPropertyChanged("IsAuthenticated");
                }
            }
        }

        private bool isNetworkAvailable;
        public bool IsNetworkAvailable
        {
            get { return isNetworkAvailable; }
            set
            {
                if (isNetworkAvailable != value)
                {
                    isNetworkAvailable = value;
                    OnPropertyChanged("IsNetworkAvailable");
                }
            }
        }

        private bool isServerAvailable;
        public bool IsServerAvailable
        {
            get { return isServerAvailable; }
            set
            {
                if (isServerAvailable != value)
                {
                    isServerAvailable = value;
                    OnPropertyChanged("IsServerAvailable");
                }
            }
        }

        private bool isStreamRunning;
        public bool IsStreamRunning
        {
            get { return isStreamRunning; }
            set
            {
                if (isStreamRunning != value)
                {
                    isStreamRunning = value;
                    OnPropertyChanged("IsStreamRunning");
                }
            }
        }

        /// <summary>
        /// Stays collapsed until an authorized login reports a demo account.
        /// </summary>
        private Visibility demoVisibility = Visibility.Collapsed;
        public Visibility DemoVisibility
        {
            get { return demoVisibility; }
            set
            {
                if (demoVisibility != value)
                {
                    demoVisibility = value;
                    OnPropertyChanged("DemoVisibility");
                }
            }
        }

        /// <summary>
        /// Null until a demo login with an end date arrives. NotAuthorized does not clear it, so
        /// the last text stays after logout.
        /// </summary>
        private string backDay;
        public string BackDay
        {
            get { return backDay; }
            set
            {
                if (backDay != value)
                {
                    backDay = value;
                    OnPropertyChanged("BackDay");
                }
            }
        }
        #endregion

        #region Ctor
        public ConnectivityPanelViewModel()
        {
            this.commManager = CommunicationManager.Instance;

            this.commManager.NetworkStatusChanged += new EventHandler<EventArgs>(this.NetworkStatusChanged);
            this.commManager.AuthorizationStatusChanged += new EventHandler<AuthorizationStatusChangeEventArgs>(this.AuthorizationStatusChanged);
            this.commManager.StreamingStatusChanged += new EventHandler<EventArgs>(this.StreamingStatusChanged);
        }
        #endregion

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so raising it without this check would throw.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Events
        internal void ToggleStreaming()
        {
            // A toggle is ignored while an earlier one is still waiting for its status event, or
            // while the stream is connecting. Repeated clicks therefore cannot start or stop
            // streaming twice.
            if (!this.pendingStreamingStatusChange && this.commManager.StreamingStatus != CommunicationManager.StreamingState.Connecting)
            {
                this.pendingStreamingStatusChange = true;

                // The direction comes from the backing field, which follows the last reported
                // streaming state and not the requested one.
                if (this.isStreamRunning)
                {
                    Markers.Model.DataStore.Instance.StopStreaming();
                }
                else
                {
                    Markers.Model.DataStore.Instance.StartStreaming();
                }
            }
        }

        private void StreamingStatusChanged(object sender, EventArgs e)
        {
            CommunicationManager.StreamingState state = this.commManager.StreamingStatus;

            // Only Connected counts as running. Connecting and every other state give false.
            this.IsStreamRunning = (state == CommunicationManager.StreamingState.Connected);

            Logger.Instance.Log(Markers.Model.Infrastructure.ModelResources.Logger_Group_Stream + " Állapot változása: " + state, Logger.LogType.Information);

            // Any streaming status event ends the pending toggle, even one reporting the same
            // state as before.
            if (this.pendingStreamingStatusChange)
            {
                this.pendingStreamingStatusChange = false;
            }
        }

        private void AuthorizationStatusChanged(object sender, AuthorizationStatusChangeEventArgs e)
        {
            AuthorizationStatus status = e.NewStatus;

            // Statuses other than NotAuthorized and Authorized change no property.
            if (status == AuthorizationStatus.NotAuthorized)
            {
                AccountName = UIMessages.UnauthenticatedName;
                IsAuthenticated = false;
                DemoVisibility = Visibility.Collapsed;
            }
            else if (status == AuthorizationStatus.Authorized)
            {
                AccountName = this.commManager.Credentials.UserName;
                IsAuthenticated = true;
                // On Authorized the response is cast to LoginResponse, so the event must carry
                // one.
                if (((LoginResponse)e.Response).IsDemo)
                {
                    DemoVisibility = Visibility.Visible;
                    if (((LoginResponse)e.Response).EndDate != null)
                    {
                        // Counts whole calendar days from today to the end date, ignoring the time
                        // of day. For example, an end date of the 20th seen on the 17th gives 20 −
                        // 17 = 3, which is formatted into the message. An end date already past
                        // gives a negative count.
                        BackDay = String.Format(" {0} nap múlva lejár.", (((LoginResponse)e.Response).EndDate.Value.Date - System.DateTime.Now.Date).Days);
                    }
                }
            }
        }

        private void NetworkStatusChanged(object sender, EventArgs e)
        {
            ConnectivityStatus state = this.commManager.NetworkStatus;

            // Every network status change is logged with the network logger group prefix before
            // the properties are updated.
            Logger.Instance.Log(Markers.Model.Infrastructure.ModelResources.Logger_Group_Network + " Állapot változása: " + state.ToString(), Logger.LogType.Information);

            switch (state)
            {
                case ConnectivityStatus.Connected:
                    // Connected marks both the network and the server as available.
                    this.IsNetworkAvailable = true;
                    this.IsServerAvailable = true;
                    break;
                case ConnectivityStatus.Disconnected:
                    // Disconnected clears only network availability; IsServerAvailable keeps its
                    // last value.
                    this.IsNetworkAvailable = false;
                    break;
                case ConnectivityStatus.ServerUnavailable:
                    // ServerUnavailable clears only server availability, so the network can still
                    // show as available.
                    this.IsServerAvailable = false;
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
