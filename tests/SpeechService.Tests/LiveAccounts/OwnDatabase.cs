/*
 * Gives one test a database of its own plus helpers that read and write its settings and build
 * request payloads for the broker at Stack.BrokerUrl. Open, Set and Get each open and dispose
 * their own context, so every Set is saved at once and no context is held between calls.
 */
using System;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Settings;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Tests.LiveAccounts
{
    /// <summary>
    /// A new database stored as the configured one (so the web app and the service use it) with the
    /// broker of the SpeechLive stand-in; the fixture's database is stored again on Dispose.
    /// </summary>
    public sealed class OwnDatabase : IDisposable
    {
        public const string Login = "author@acme.example";
        /// <summary>
        /// Kept encrypted: payloads and the database both carry this value, never the plain
        /// password.
        /// </summary>
        public static readonly string Password = Encryption.I.EncryptString("Secret1!");

        readonly ConfiguredStack stack;
        public DatabaseConnectionSettings Settings { get; }

        public OwnDatabase(ConfiguredStack stack)
        {
            this.stack = stack;
            // This must run before Set, because Set opens a context on Settings.
            Settings = Stack.UseNewDatabase();
            Set("SpeechLive.BrokerUrl", Stack.BrokerUrl);
        }

        public Entities Open()
        {
            // The connection string of this database is passed explicitly rather than read from
            // the config file, so Open still reaches it after Dispose has restored the fixture's
            // database.
            return new ModelHelper().GetDBContext(Settings.ToConnectionString());
        }

        public void Set(string name, string value)
        {
            using (Entities context = Open())
            {
                var settings = new SettingRepository(context);
                settings.SetSettingValue(name, value);
                settings.SaveChanges();
            }
        }

        public string Get(string name)
        {
            using (Entities context = Open())
            {
                return new SettingRepository(context).GetSettingValue(name);
            }
        }

        public static SpeechLiveAccount Account(int id, string password = null)
        {
            // A null password means the correct encrypted one; tests pass Placeholder or a wrongly
            // encrypted password to reach the other paths.
            return new SpeechLiveAccount { ID = id.ToString(), Login = Login, Password = password ?? Password };
        }

        public static SpeechLiveDBSettings Broker(string url = Stack.BrokerUrl)
        {
            // Callers pass an address nothing answers to make the collector fail to connect; the
            // ten-second timeout bounds how long that takes.
            return new SpeechLiveDBSettings { BrokerUrl = url, ConnectionTimeoutSeconds = 10 };
        }

        public void Dispose()
        {
            // Only the config file is rewritten, which is what the web app and the service read to
            // pick their database.
            DbConfigFileManager.I.WriteEncryptedConnectionString(Encryption.I.EncryptString(stack.Database.ToConnectionString()));
        }
    }
}
