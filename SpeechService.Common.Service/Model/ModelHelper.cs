using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using SpeechService.Common.Service.DataAccess;
using SpeechService.Common.Service.Model.Data;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Common.Service.Model
{
    /// <summary>
    /// Makes open database contexts, from the stored connection string or from a given one.
    /// </summary>
    public class ModelHelper
    {
        /// <summary>
        /// Uses the connection string of the encrypted config file; without that file no context can
        /// be made.
        /// </summary>
        public Entities GetDBContext(DbContextCallOrigin origin = DbContextCallOrigin.SpeechLiveServiceConnector)
        {
            Trace.LogEnter(nameof(ModelHelper), nameof(GetDBContext), "origin: {0}", origin);

            return GetDBContext(Encryption.I.DecryptString(DbConfigFileManager.I.ReadEncryptedConnectionString()));
        }

        /// <summary>
        /// Opens the connection at once, so an unreachable database fails here (as an
        /// EntityException); a database file that does not exist is not created.
        /// </summary>
        public Entities GetDBContext(string connectionString)
        {
            Trace.LogEnter(nameof(ModelHelper), nameof(GetDBContext));

            DbConfiguration.LoadConfiguration(typeof(Entities));
            EntityConnectionStringBuilder entityBuilder = new EntityConnectionStringBuilder(connectionString);
            DbProviderFactory factory = DbConfiguration.DependencyResolver.GetService<DbProviderFactory>(entityBuilder.Provider);
            DbConnectionStringBuilder providerBuilder = new DbConnectionStringBuilder { ConnectionString = entityBuilder.ProviderConnectionString };
            providerBuilder["FailIfMissing"] = "True";
            // EF binds Guid parameters as text, so Guids are stored as text too.
            providerBuilder["BinaryGUID"] = "False";

            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = providerBuilder.ConnectionString;

            Entities context = new Entities(connection);
            try
            {
                ((IObjectContextAdapter)context).ObjectContext.Connection.Open();
            }
            catch
            {
                context.Dispose();
                throw;
            }

            return context;
        }
    }
}
