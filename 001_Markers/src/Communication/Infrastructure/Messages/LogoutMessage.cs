
/*
 * Logout request that differs from its base only by targeting the logout.php page.
 */
namespace Markers.Communication.Infrastructure.Messages
{
    internal class LogoutMessage : StatusChangeRequest
    {
        public override string PageUri
        {
            get { return "logout.php"; }
        }

        public LogoutMessage()
        {
        }
    }
}
