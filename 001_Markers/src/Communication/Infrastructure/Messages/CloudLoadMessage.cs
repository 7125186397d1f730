namespace Markers.Communication.Infrastructure.Messages
{
    /// <summary>
    /// Asks for the stored cloud items; an empty token asks for every item.
    /// </summary>
    public class CloudLoadMessage : CloudRequest
    {
        public override string PageUri { get { return "cloudload.php"; } }

        public string Token { get; set; }

        protected internal override string ParamsPattern
        {
            get { return "token={2}&" + base.ParamsPattern; }
        }

        protected override string GetSerializedContent()
        {
            return string.Format(ParamsPattern, UserId, PROG_NAME, Token);
        }
    }
}
