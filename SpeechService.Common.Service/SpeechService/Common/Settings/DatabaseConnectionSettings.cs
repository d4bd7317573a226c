/*
 * Builds and parses the entity connection string for the service database. ToConnectionString
 * joins ServerName and DatabaseName into the data source and adds either uid and pwd or integrated
 * security. CreateFromConnectionString splits such a string back, choosing the authentication type
 * only by whether integrated security is present.
 */
using System;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.IO;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Common.Settings
{
    /// <summary>
    /// The database connection: the database file DatabaseName in the folder ServerName, reached
    /// through the SQLite EF provider. SQLite files need no sign-in, so user name and password are
    /// only carried along in the connection string.
    /// </summary>
    public class DatabaseConnectionSettings
    {
        public const string ProviderName = "System.Data.SQLite.EF6";

        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public DatabaseAuthenticationType AuthenticationType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The EF entity connection string, e.g. provider=System.Data.SQLite.EF6;provider connection
        /// string="data source=/var/db/SpeechService.db;integrated security=True".
        /// </summary>
        public string ToConnectionString()
        {
            DbConnectionStringBuilder providerBuilder = new DbConnectionStringBuilder();
            // Null names become empty strings so Path.Combine does not throw. With both null the
            // data source is empty; with only DatabaseName set it is that name alone.
            providerBuilder["data source"] = Path.Combine(ServerName ?? string.Empty, DatabaseName ?? string.Empty);
            if (AuthenticationType == DatabaseAuthenticationType.ActiveDirectoryPassword)
            {
                providerBuilder["uid"] = UserName ?? string.Empty;
                providerBuilder["pwd"] = Password ?? string.Empty;
            }
            else
            {
                // Every type other than ActiveDirectoryPassword writes integrated security, so
                // reading the string back yields WindowsAuthentication for all of them.
                providerBuilder["integrated security"] = "True";
            }

            return new EntityConnectionStringBuilder { Provider = ProviderName, ProviderConnectionString = providerBuilder.ConnectionString }.ConnectionString;
        }

        public static DatabaseConnectionSettings CreateFromConnectionString(string connectionString, ConnectionStringPasswordType passwordType)
        {
            // Only the provider part of the entity string is parsed, and DbConnectionStringBuilder
            // matches keys without regard to case.
            DbConnectionStringBuilder providerBuilder = new DbConnectionStringBuilder { ConnectionString = new EntityConnectionStringBuilder(connectionString).ProviderConnectionString };
            string dataSource = Value(providerBuilder, "data source");
            // With passwordType Encrypted, a non-empty pwd is stored in Password after
            // Encryption.I.EncryptString; an empty or missing one is kept as it is.
            string password = Value(providerBuilder, "pwd");

            // A data source of "/var/db/SpeechService.db" gives ServerName "/var/db" and
            // DatabaseName "SpeechService.db"; a missing data source leaves both null.
            return new DatabaseConnectionSettings
            {
                ServerName = Path.GetDirectoryName(dataSource),
                DatabaseName = Path.GetFileName(dataSource),
                AuthenticationType = providerBuilder.ContainsKey("integrated security") ? DatabaseAuthenticationType.WindowsAuthentication : DatabaseAuthenticationType.ActiveDirectoryPassword,
                UserName = Value(providerBuilder, "uid"),
                Password = passwordType == ConnectionStringPasswordType.Encrypted && !string.IsNullOrEmpty(password) ? Encryption.I.EncryptString(password) : password
            };
        }

        private static string Value(DbConnectionStringBuilder builder, string key)
        {
            // An absent key gives null rather than an exception.
            return builder.TryGetValue(key, out object value) ? Convert.ToString(value) : null;
        }
    }
}
