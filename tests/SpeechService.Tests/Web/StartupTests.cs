/*
 * Checks the status that the shared fixture recorded before configuration, then checks that
 * default service settings can be saved.
 */
using System.Net;
using System.Net.Http;
using Xunit;

namespace SpeechService.Tests.Web
{
    [Collection(ConfiguredStackCollection.Name)]
    public class StartupTests
    {
        readonly ConfiguredStack stack;

        public StartupTests(ConfiguredStack stack)
        {
            this.stack = stack;
        }

        [Fact]
        public void CheckStartupControllersAnswer466UntilTheDatabaseIsConfigured()
        {
            // The 466 was recorded by the fixture before it configured the database. By the time
            // this test runs, the database is already configured.
            Assert.Equal((HttpStatusCode)466, stack.StatusBeforeConfiguration);
            Assert.Equal(HttpStatusCode.OK, Stack.Send(HttpMethod.Put, "config/speechservice", new Common.Settings.ServiceSettings()).StatusCode);
        }
    }
}
