/*
 * Turns the server's XML login reply into a LoginResponse: the demo flag, the server time, an
 * optional start/end period and an optional list of market definitions gathered into a
 * MarketConfiguration. Deserialize fills a fresh instance whose constructor has already created an
 * empty configuration. Any failure while reading is rethrown as InvalidCastException wrapping the
 * original exception. A separate static check recognises the text reply that signals the account
 * is already logged in.
 */
using System;
using System.Xml.Linq;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    internal class LoginResponse : StatusChangeResponse
    {
        public DateTime? ServerDate { get; protected set; }
        public DateTime? StartDate { get; protected set; }
        public DateTime? EndDate { get; protected set; }
        public bool IsDemo { get; protected set; }
        public MarketConfiguration Configuration { get; protected set; }


        /// <summary>
        /// The configuration is created empty up front so Deserialize can add market rows without a
        /// null check; with no "markets" element it stays empty.
        /// </summary>
        public LoginResponse()
        {
            Configuration = new MarketConfiguration(null);
        }


        /// <summary>
        /// Reports if the server has refused a Login attempt because the account is already logged.
        /// </summary>
        internal static bool IsAccountAlreadyInUseErrorMessage(string[] result)
        {
            // Both sides are upper-cased, so the prefix test ignores case. An empty array throws
            // IndexOutOfRangeException and a null first entry throws NullReferenceException. The
            // check runs under the shared SyncObject lock.
            lock (SyncObject)
                return result[0].ToUpper().StartsWith(LegacyConstants.ErrorCode_AlreadyLoggedIn.ToUpper());
        }



        /// <summary>
        /// Parsa an xml element to create a LoginResponse
        /// </summary>
        /// <param name="root">The root element of the document</param>
        /// <returns></returns>
        internal static LoginResponse Deserialize(XElement root)
        {
            var response = new LoginResponse();
            try
            {
                // "demo" and "servertime" are required: a missing attribute leaves attr null,
                // .Value throws, and the catch below turns that into InvalidCastException. Only
                // the exact text "yes" gives true, so "Yes" gives false.
                var attr = root.Attribute("demo");
                response.IsDemo = attr.Value == "yes";

                attr = root.Attribute("servertime");
                response.ServerDate = ParseDateTime(attr.Value);

                var perElem = root.Element("period");
                // The period element is optional, but once it is present both its start and end
                // attributes must exist.
                if (perElem != null)
                {
                    attr = perElem.Attribute("start");
                    response.StartDate = ParseDateTime(attr.Value);

                    attr = perElem.Attribute("end");
                    response.EndDate = ParseDateTime(attr.Value);
                }


                //read the market configuration
                var mkElem = root.Element("markets");
                // Every child of "markets" must carry all six attributes and a numeric bestlevel.
                // One bad entry fails the whole parse, and the rows already added are lost with
                // the response.
                if (mkElem != null)
                    foreach (var mk in mkElem.Elements())
                    {
                        // Status is Open only for the exact, case-sensitive value "open"; "OPEN",
                        // "closed" or "" all give Unknown.
                        response.Configuration.AddRow(new MarketConfiguration.MarketDefinition
                        {
                            Code = mk.Attribute("code").Value,
                            BestLevel = int.Parse(mk.Attribute("bestlevel").Value),
                            Currency = mk.Attribute("currency").Value,
                            Name = mk.Attribute("name").Value,
                            Prefix = mk.Attribute("prefix").Value,
                            Status = mk.Attribute("marketstatus").Value.Length >= 4
                                         ? mk.Attribute("marketstatus").Value == "open"
                                               ? MarketStatus.Open
                                               : MarketStatus.Unknown
                                         : MarketStatus.Unknown
                        });
                    }




                return response;
            }
            catch (Exception e)
            {
                // Every failure is reported the same way, including FormatException from int.Parse
                // and NullReferenceException from a missing attribute. The original stays
                // available as the inner exception.
                throw new InvalidCastException(
                   string.Format(LegacyErrors.DeserializationError, e.Message), e);
            }
        }

    }
}
