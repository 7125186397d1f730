using System;
using Markers.Communication.Infrastructure.Messages;

namespace Markers.Communication
{
	/// <summary>
	/// Status of authorized process
	/// </summary>
	public class AuthorizationStatusChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the response whichbrings additional status information.
        /// </summary>
        public StatusChangeResponse Response { get; set; }

        /// <summary>
        /// old status
        /// </summary>
        public AuthorizationStatus OldStatus { get; set; }

        /// <summary>
        /// new status
        /// </summary>
        public AuthorizationStatus NewStatus { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuthorizationStatusChangeEventArgs"/> class.
        /// </summary>
        /// <param name="oldStatus">The old status.</param>
        /// <param name="newStatus">The new status.</param>
        /// <param name="response">The response.</param>
        public AuthorizationStatusChangeEventArgs(AuthorizationStatus oldStatus, AuthorizationStatus newStatus, StatusChangeResponse response)
        {
            OldStatus = oldStatus;
            NewStatus = newStatus;
            Response = response;
        }
    }
}
