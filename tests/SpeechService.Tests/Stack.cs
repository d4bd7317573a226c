using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using SpeechService.Common.Communication.Requests;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Settings;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Tests
{
    /// <summary>
    /// What tests/run.sh starts for the tests: the web app behind nginx (port 8471), the SpeechLive
    /// stand-in (broker on 8731) and Azurite, with a work folder of their own.
    /// </summary>
    public static class Stack
    {
        public const string WebUrl = "http://127.0.0.1:8471/";
        public const string BrokerUrl = "http://127.0.0.1:8731/broker";
        public const string Admin = "EXAMPLE\\alice", AdminPassword = "alice-pw";
        public const string Author = "EXAMPLE\\bob", AuthorPassword = "bob-pw";

        public static readonly string Repo = Environment.GetEnvironmentVariable("SPEECHSERVICE_REPO");
        public static readonly string Work = Environment.GetEnvironmentVariable("SPEECHSERVICE_TEST_WORK");

        static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(WebUrl), Timeout = TimeSpan.FromMinutes(2) };

        /// <summary>
        /// Sends a request to the started web app; a payload object travels as the JSON payload of a
        /// SpeechServiceConfigurationRequest, a string as the body itself.
        /// </summary>
        public static HttpResponseMessage Send(HttpMethod method, string path, object payload = null, bool testOnly = false,
                                               string user = Admin, string password = AdminPassword)
        {
            var request = new HttpRequestMessage(method, path);
            if (user != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)));
            }
            if (payload != null)
            {
                string body = payload as string ?? JsonConvert.SerializeObject(new SpeechServiceConfigurationRequest { TestOnly = testOnly, JsonPayload = JsonConvert.SerializeObject(payload) });
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            return Client.SendAsync(request).Result;
        }

        public static string Body(this HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// A new database file made by the stand-in script stubs/db/create-database.sh.
        /// </summary>
        public static DatabaseConnectionSettings NewDatabase()
        {
            string file = Path.Combine(Work, "db-" + Guid.NewGuid().ToString("N") + ".db");
            Run("sh", Path.Combine(Repo, "stubs/db/create-database.sh") + " " + file);
            return new DatabaseConnectionSettings { ServerName = Work, DatabaseName = Path.GetFileName(file) };
        }

        /// <summary>
        /// Stores the connection as PUT /config/db does, for tests whose job is not that one.
        /// </summary>
        public static DatabaseConnectionSettings UseNewDatabase()
        {
            DatabaseConnectionSettings settings = NewDatabase();
            DbConfigFileManager.I.WriteEncryptedConnectionString(Encryption.I.EncryptString(settings.ToConnectionString()));
            return settings;
        }

        public static string Run(string program, string arguments)
        {
            var start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(program + " " + arguments + ": " + output);
                }
                return output;
            }
        }

        /// <summary>
        /// Polls until the condition holds, failing after the timeout.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int seconds, string what)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("waited " + seconds + " s for " + what);
                }
                Thread.Sleep(500);
            }
        }
    }
}
