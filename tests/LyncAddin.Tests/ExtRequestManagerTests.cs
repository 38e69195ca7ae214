/*
 * Checks ExtRequestManager with a null bootstrapper: IsSupportedURL accepts a scheme-and-colon URL
 * but not the bare scheme or a tel URL, and HandleURL on an unsupported URL returns without
 * throwing.
 */
using ExtRequestFramework;
using Xunit;

namespace LyncAddin.Tests
{
    public class ExtRequestManagerTests
    {
        [Fact]
        public void OnlyFlareUrlsAreHandled()
        {
            ExtRequestManager manager = new ExtRequestManager(null);
            Assert.True(manager.IsSupportedURL("avaya-flare:call?tel:5551234"));
            Assert.False(manager.IsSupportedURL("avaya-flare"));
            Assert.False(manager.IsSupportedURL("tel:5551234"));
            // An unsupported URL is dropped before anything reaches the bootstrapper.
            manager.HandleURL("callto:5551234");
        }
    }
}
