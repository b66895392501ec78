using time.track;
using Xunit;

namespace timetrackService.Tests
{
    [Collection("service")]
    public class StartTests
    {
        [Fact]
        public void WithoutSettingsTheServiceHasNoLogic()
        {
            ServiceFixture.WriteSettings(null);

            var service = new time.track.timetrackService("");

            Assert.Null(service.Logic);
        }
    }
}
