using Markers.Extensions;
using Xunit;

namespace Markers.Tests
{
    /// <summary>
    /// The remembered password (AppConfig) is stored encrypted and read back with the same key.
    /// </summary>
    public class EncryptionTests
    {
        [Fact]
        public void RememberedPasswordRoundTripsAndAWrongKeyGivesNothing()
        {
            string stored = "jelszó123".Encrypt("key-1");

            Assert.NotEqual("jelszó123", stored);
            Assert.Equal("jelszó123", stored.Decrypt("key-1"));
            Assert.Equal(string.Empty, stored.Decrypt("key-2"));
        }
    }
}
