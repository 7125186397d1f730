/*
 * Parses the server's text reply to a mail request. Succeeded becomes true only when the first
 * line contains the sent marker, compared case-insensitively. Any other reply throws, so a
 * response that is returned always has Succeeded set to true.
 */
using System;
using System.Linq;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    internal class MarkerMailResponse : ServiceResponse
    {
        public bool Succeeded { get; protected set; }

        /// <summary>
        /// Parses a string to create a <seealso cref="MarkerMailResponse"/>.
        /// </summary>
        /// <param name="rawData">The RAW response to be deserialized.</param>
        /// <returns></returns>
        internal static MarkerMailResponse Deserialize(string[] rawData)
        {
            // An empty array is reported as NullReferenceException with the NullResponse message
            // and is not wrapped like the other failures.
            if (rawData.Length > 0)
            {
                var response = new MarkerMailResponse { RawData = rawData };

                try
                {
                    if (rawData[0].ToLower().Contains(LegacyConstants.MarkerMailMessage_Status_Sent.ToLower()))
                    {
                        response.Succeeded = true;
                        return response;
                    }

                    throw new InvalidCastException(LegacyErrors.InvalidHeader);
                }
                catch (Exception e)
                {
                    // Both the invalid-header case and any unexpected exception end up here.
                    // Callers see one InvalidCastException type whose message embeds the inner
                    // message.
                    throw new InvalidCastException(string.Format(LegacyErrors.DeserializationError, e.Message), e);
                }

            }

            throw new NullReferenceException(LegacyErrors.NullResponse);
        }
    }
}
