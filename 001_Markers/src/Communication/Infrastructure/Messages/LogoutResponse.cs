/*
 * Validates the server's text reply to a logout. The first line must contain the logged-out
 * marker, compared case-insensitively, and the raw lines are kept on the returned response.
 */
using System;
using System.Linq;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    internal class LogoutResponse : StatusChangeResponse
    {
      

        /// <summary>
        /// Parses a string to create a <seealso cref="LogoutResponse"/>.
        /// </summary>
        /// <param name="rawData">The RAW response to be deserialized.</param>
        /// <returns></returns>
        internal static LogoutResponse Deserialize(string[] rawData)
        {
            // An empty array is reported as NullReferenceException with the NullResponse message
            // and is not wrapped.
            if (rawData.Length > 0)
            {
                var response = new LogoutResponse { RawData = rawData };

                try
                {
                    if (rawData[0].ToLower().Contains(LegacyConstants.LoggedOut.ToLower()))
                        return response;

                    // This header error is caught just below and rewrapped, so callers get a
                    // DeserializationError whose inner exception carries InvalidHeader.
                    throw new InvalidCastException(LegacyErrors.InvalidHeader);
                }
                catch (Exception e)
                {
                    throw new InvalidCastException(string.Format(LegacyErrors.DeserializationError, e.Message), e);
                }

            }

            throw new NullReferenceException(LegacyErrors.NullResponse);
        }
    }
}
