using System;
using System.Net;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// A request posted to the server. The body always ends with the base pattern: user id and
    /// program name in slots {0} and {1}; subclasses put their own fields before it.
    /// </summary>
    public abstract class BaseRequest
    {
        public const string PROG_NAME = "Markers";

        public Guid UserId { get; set; }

        public CookieContainer Cookies { get; set; }

        public abstract string PageUri { get; }

        protected internal virtual string ParamsPattern
        {
            get { return "userid={0}&prog={1}"; }
        }

        protected virtual string GetSerializedContent()
        {
            return string.Format(ParamsPattern, UserId, PROG_NAME);
        }

        public string Serialize()
        {
            return GetSerializedContent();
        }

        /// <summary>
        /// The page on the server set in CommunicationManager.HttpServerUri.
        /// </summary>
        public virtual string GetFullUri()
        {
            return CommunicationManager.Instance.HttpServerUri + PageUri;
        }
    }
}
