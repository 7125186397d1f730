/*
 * Event arguments that carry a map from Guid keys to strings, passed in through the constructor
 * and settable only by this class or its subclasses.
 */
using System;
using System.Collections.Generic;

namespace Markers.ViewModel
{
    public class CloudRestoreEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the view content.
        /// </summary>
        /// <value>The view.</value>
        public Dictionary<Guid, String> ViewContent { get; protected set; }

        public CloudRestoreEventArgs(Dictionary<Guid, String> view)
            : base()
        {
            ViewContent = view;
        }
    }
}
