/*
 * Builds the login query. The escaped user name and password, the running assembly's version and
 * the partner code go into slots 2 to 5 of ParamsPattern, and "&type=xml" is appended after the
 * base pattern.
 */
using System;

using Markers.Communication.Infrastructure;
using Markers.Communication.Infrastructure.Resources;
using System.Reflection;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Message used when login is attempted.
    /// </summary>
    class LoginMessage : StatusChangeRequest
    {
        public override string PageUri { get { return "login.php"; } }

        protected internal override string ParamsPattern
        {
            get
            {
                return "user={2}&password={3}&verzio={4}&partner={5}&" + base.ParamsPattern + "&type=xml";
            }
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Written into slot 5 as a plain integer.
        /// </summary>
        public int PartnerCode { get; set; }

        protected override string GetSerializedContent()
        {
            var version = Assembly.GetExecutingAssembly().FullName.Split(',')[1].Split('=')[1].Trim();

            // The user name and password are escaped before being placed into the query string.
            return string.Format(
                ParamsPattern,
                this.UserId,
                PROG_NAME,
                Uri.EscapeDataString(this.UserName ?? string.Empty),
                Uri.EscapeDataString(this.Password ?? string.Empty),
                version,
                this.PartnerCode);
        }
    }
}
