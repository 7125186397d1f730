/*
 * Holds a market's name and prefix as settable strings.
 */
namespace Markers.ViewModel
{
    internal class LoginMarket
    {
        public string Name { get; set; }
        public string Prefix { get; set; }
    }
}
