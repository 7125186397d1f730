/*
 * Reads the reply to an issue report. It succeeds only when the first line contains
 * LegacyConstants.ReportMessage_Status_Sent, ignoring case; any other first line or an empty reply
 * throws.
 */
using System;
using System.Linq;

using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    class IssueReportResponse : ServiceResponse
    {
        /// <summary>
        /// Only ever set to true. Failure shows up as an exception, not as a false value.
        /// </summary>
        public bool Succeeded { get; protected set; }

        internal static IssueReportResponse Deserialize(string[] rawData)
        {
            if (rawData.Length != 0)
            {
                var response = new IssueReportResponse { RawData = rawData };

                try
                {
                    if (rawData[0].ToLower().Contains(LegacyConstants.ReportMessage_Status_Sent.ToLower()))
                    {
                        response.Succeeded = true;
                        return response;
                    }
                    else
                    {
                        // Caught by the catch below and rewrapped, so the final message nests the
                        // InvalidHeader text.
                        throw new InvalidCastException(LegacyErrors.InvalidHeader);
                    }
                }
                catch (Exception e)
                {
                    throw new InvalidCastException(string.Format(LegacyErrors.DeserializationError, e.Message), e);
                }
            }
            else
            {
                throw new NullReferenceException(LegacyErrors.NullResponse);
            }
        }
    }
}
