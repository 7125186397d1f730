using System;
using Markers.Communication;
using Markers.Communication.Infrastructure.Messages;
using Markers.Communication.Infrastructure.Resources;
using Markers.ViewModel.Infrastructure.Resources;

namespace Markers.Model
{
    /// <summary>
    /// The signed-in user. It alone sets the credentials of the communication, signs in and out,
    /// and tells the trial account and the days left of the subscription.
    /// </summary>
    public sealed class User
    {
        private static readonly object syncRoot = new object();
        private static volatile User instance;
        private bool isLoggingIn;

        public static User Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new User();
                    }
                }
                return instance;
            }
        }

        private User()
        {
            UserName = string.Empty;
            Password = string.Empty;
            CommunicationManager.Instance.AuthorizationStatusChanged += AuthorizationStatusChanged;
            CommunicationManager.Instance.CommunicationError += CommunicationError;
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }

        public AuthorizationStatus CurrentAuthorizationStatus
        {
            get { return CommunicationManager.Instance.Status; }
        }

        public bool IsAuthorized
        {
            get { return CurrentAuthorizationStatus == AuthorizationStatus.Authorized; }
        }

        /// <summary>
        /// The trial account is the one the login window's trial button uses.
        /// </summary>
        public bool IsTrialAccount
        {
            get { return UserName == UIMessages.TrialAccountName; }
        }

        /// <summary>
        /// Days from the server's date of the last sign-in to the end of the subscription period it
        /// gave; int.MaxValue when it gave no end.
        /// </summary>
        public int SubscriptionEndsIn { get; private set; }

        /// <summary>
        /// Raised when signing in or out has completed.
        /// </summary>
        public event EventHandler<EventArgs> StatusChanged;

        public void Login(int partnerCode)
        {
            CommunicationManager.Instance.Credentials = new Credentials(UserName, Password, partnerCode);
            isLoggingIn = true;
            CommunicationManager.Instance.InitializeCommunication();
        }

        public void Login()
        {
            Login(0);
        }

        public void Logout()
        {
            CommunicationManager.Instance.TerminateCommunication();
        }

        private void AuthorizationStatusChanged(object sender, AuthorizationStatusChangeEventArgs e)
        {
            isLoggingIn = false;
            LoginResponse response = e.Response as LoginResponse;
            if (e.NewStatus == AuthorizationStatus.Authorized && response != null)
            {
                SubscriptionEndsIn = response.EndDate.HasValue
                    ? (response.EndDate.Value.Date - (response.ServerDate ?? DateTime.Now).Date).Days
                    : int.MaxValue;
            }

            if (StatusChanged != null)
                StatusChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A failed sign-in is an account error; an account already in use is told by its plain
        /// message, which the login window waits on before signing in again.
        /// </summary>
        private void CommunicationError(object sender, CommunicationErrorEventArgs e)
        {
            if (isLoggingIn && CurrentAuthorizationStatus == AuthorizationStatus.NotAuthorized)
            {
                isLoggingIn = false;
                Exception exception = e.ExceptionInfo.Message.Contains(LegacyErrors.AccountAlreadyInUse)
                    ? new InvalidOperationException(LegacyErrors.AccountAlreadyInUse)
                    : e.ExceptionInfo;
                ErrorDataProvider.Instance.Report(exception, ErrorType.AccountRelated);
            }
            else
            {
                ErrorDataProvider.Instance.Report(e.ExceptionInfo, ErrorType.Communication);
            }
        }
    }
}
