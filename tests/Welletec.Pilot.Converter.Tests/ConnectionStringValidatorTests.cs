using Xunit;

namespace Welletec.Pilot.Converter.Tests
{
    public class ConnectionStringValidatorTests
    {
        [Theory]
        [InlineData("http://server:5545", true)]
        [InlineData("server:5545", true)]
        [InlineData("http://server:5545/db", false)]
        [InlineData("ftp://server", false)]
        [InlineData("http://ser ver", false)]
        public void IsValidUrl_AcceptsOnlyHttpOrTcpRoots(string url, bool valid)
        {
            Assert.Equal(valid, ConnectionStringValidator.IsValidUrl(url));
        }

        [Fact]
        public void NormalizeUri_AddsTcpSchemeOnlyWhereNoneIsGiven()
        {
            // The bare host:port form is the one that gains a scheme; an http address passes
            // through unchanged.
            Assert.Equal("net.tcp://server:5545", ConnectionStringValidator.NormalizeUri("server:5545"));
            Assert.Equal("http://server:5545", ConnectionStringValidator.NormalizeUri("http://server:5545"));
        }
    }
}
