using System;
using System.Globalization;
using System.Xml.Linq;
using Markers.Communication.Infrastructure.Resources;

namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// A server reply, kept as its raw lines, with the error checks and value parsers the replies
    /// share. An error reply's first line starts with LegacyConstants.ErrorCode_Prefix.
    /// </summary>
    public abstract class BaseResponse
    {
        protected static readonly object SyncObject = new object();

        public string[] RawData { get; protected set; }

        public static bool IsErrorMessage(string[] result)
        {
            return StartsWith(result, LegacyConstants.ErrorCode_Prefix);
        }

        /// <summary>
        /// The login reply is XML; its error form is a root element named LegacyConstants.ErrorElement.
        /// </summary>
        public static bool IsErrorMessage(XElement root)
        {
            return root.Name.LocalName == LegacyConstants.ErrorElement;
        }

        /// <summary>
        /// The user is not logged in (session unknown or expired).
        /// </summary>
        public static bool IsAuthorizationErrorMessage(string[] result)
        {
            return StartsWith(result, LegacyConstants.ErrorCode_NotLoggedIn);
        }

        public static bool IsErrorInsufficientPermissionMessage(string[] result)
        {
            return StartsWith(result, LegacyConstants.ErrorCode_InsufficientPermission);
        }

        private static bool StartsWith(string[] result, string code)
        {
            return result.Length > 0 && result[0].StartsWith(code, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The fields of the first line.
        /// </summary>
        public static string[] GetValueArray(string[] rawData)
        {
            return rawData[0].Split(LegacyConstants.Delimiter[0]);
        }

        protected static DateTime ParseDateTime(string value)
        {
            return DateTime.ParseExact(value, new string[] { LegacyConstants.DateFormatGetData, LegacyConstants.DateFormatDate }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        protected static decimal ParseDecimal(string value)
        {
            return decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        protected static double ParseDouble(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        protected static uint ParseUInt32(string value)
        {
            return uint.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }
    }
}
