using System;
using System.Linq;

namespace Markers.Communication
{
    public class Credentials
    {
        /// <summary>
        /// .. from the accomplished login shall be re-used in all the subsequent communications with the server
        /// </summary>
        private System.Net.CookieContainer cookies;
        /// <summary>
        /// The container is created lazily on first read, so a fresh instance never hands out null
        /// and every request built from it shares the same cookie jar.
        /// </summary>
        public System.Net.CookieContainer Cookies
        {
            get
            {
                if (cookies == null)
                {
                    cookies = new System.Net.CookieContainer();
                }
                return cookies;
            }
            internal set
            {
                cookies = value;
            }
        }
        /// <summary>
        /// user's login name
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// user's password
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// user in the form of a uniqe identifier
        /// </summary>
        public Guid UserId { get; set; }
        public Int32 PartnerCode { get; set; }
        public Credentials()
        {
            // Every instance gets a new random identifier; a caller that needs a stable one has to
            // overwrite it after construction.
            UserId = Guid.NewGuid();
        }
        /// <summary>
        /// Chains to the parameterless constructor so the generated UserId is kept.
        /// </summary>
        public Credentials(string userName, string password, Int32 partnerCode) : this()
        {
            this.UserName = userName;
            this.Password = password;
            this.PartnerCode = partnerCode;
        }
    }
}
