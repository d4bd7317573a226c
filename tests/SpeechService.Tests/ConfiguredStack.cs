using System;
using System.Net;
using System.Net.Http;
using SpeechService.Common.Settings;
using Xunit;

namespace SpeechService.Tests
{
    /// <summary>
    /// Every test that needs the stored database configuration belongs to this collection, so the web
    /// app is first seen unconfigured and then configured once through PUT /config/db.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ConfiguredStackCollection : ICollectionFixture<ConfiguredStack>
    {
        public const string Name = "configured stack";
    }

    public class ConfiguredStack
    {
        static readonly object PlaceholderServiceSettings = new ServiceSettings();

        /// <summary>
        /// What a [CheckStartup] controller answered before any database was configured.
        /// </summary>
        public HttpStatusCode StatusBeforeConfiguration { get; }

        public DatabaseConnectionSettings Database { get; }

        public ConfiguredStack()
        {
            StatusBeforeConfiguration = Stack.Send(HttpMethod.Put, "config/speechservice", PlaceholderServiceSettings).StatusCode;
            Database = Stack.NewDatabase();
            HttpResponseMessage stored = Stack.Send(HttpMethod.Put, "config/db", Database);
            if (stored.StatusCode != HttpStatusCode.OK)
            {
                throw new InvalidOperationException("PUT /config/db: " + stored.StatusCode + " " + stored.Body());
            }
            Stack.WaitUntil(() => Stack.Send(HttpMethod.Put, "config/speechservice", PlaceholderServiceSettings).StatusCode != (HttpStatusCode)466, 60, "the startup check to pass");
        }
    }
}
