/*
 * Checks a database, given an entity connection string, in four ordered stages: connect and build
 * a context, compare the stored version, read the dictation table, then write a setting. When only
 * the server is reachable, the database is created first. Each stage returns its own result
 * entries, which TestConnection appends in order, stopping at the first stage with any non-success
 * entry. GetResultWithSkippedSteps then pads the list with skipped entries, matching entries to
 * the fixed step order by position. Only SqlException and DataException become results; other
 * exceptions leave TestConnection.
 */
namespace SpeechService.Impl.RestControllers.Testing
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity.Core.EntityClient;
    using System.Data.SqlClient;
    using System.Linq;
    using Common.Enums;
    using Common.Service;
    using Common.Service.Model;
    using Common.Settings.Validation;
    using Helpers;
    using Zentevik.GALNENIA.SpeechExec;
    using Resources = Common.Service.Properties.Resources;

    /// <summary>
    /// The database connection tester.
    /// </summary>
    public static class DbConnectionTester
    {
        /// <summary>
        /// Expected schema version, written into the VERSION table of a newly created database and
        /// compared as an exact, case-sensitive string with the value read back in CheckDbVersion.
        /// </summary>
        private static string DBVERSION = "6.0";

        /// <summary>
        /// The test connection.
        /// </summary>
        /// <param name="connectionString">
        /// The connection string.
        /// </param>
        /// <returns>
        /// The list of <see cref="ValidationStepResultInfo"/>.
        /// </returns>
        public static List<ValidationStepResultInfo> TestConnection(string connectionString)
        {
            Trace.LogEnter(nameof(DbConnectionTester), nameof(TestConnection));

            List<ValidationStepResultInfo> results = new List<ValidationStepResultInfo>();

            // step 1
            var connectionAndDbCreationResults = CheckConnectionAndCreateDbIfNeeded(connectionString);
            results.AddRange(connectionAndDbCreationResults);
            // A stage can partly succeed, such as connection success with context failure, so any
            // non-success entry ends the run, not only a failed first entry.
            if (connectionAndDbCreationResults.Any(r => r.ValidationStepResult != ValidationStepResult.success))
            {
                return GetResultWithSkippedSteps(results);
            }
            
            // step 2
            var dbVersionResults = CheckDbVersion(connectionString);
            results.AddRange(dbVersionResults);
            if (dbVersionResults.Any(r => r.ValidationStepResult != ValidationStepResult.success))
            {
                return GetResultWithSkippedSteps(results);
            }
            
            // step 3
            var dictationTableResults = CheckDictationTable(connectionString);
            results.AddRange(dictationTableResults);
            if (dictationTableResults.Any(r => r.ValidationStepResult != ValidationStepResult.success))
            {
                return GetResultWithSkippedSteps(results);
            }

            // step 4
            var settingsTableResults = CheckSettingsTableInsertUpdate(connectionString);
            // The last stage is appended without a check because nothing follows it; when every
            // stage ran, the list already holds six entries and no skipped ones are added.
            results.AddRange(settingsTableResults);

            return GetResultWithSkippedSteps(results);
        }

        /// <summary>
        /// Tries the context first. On failure it opens a plain SqlConnection to tell an
        /// unreachable database from a context problem, and if the database can't be opened it
        /// connects without a catalog, creates the database and retries the context. Returns one
        /// entry when the server is unreachable, otherwise two: connection, then context.
        /// </summary>
        private static List<ValidationStepResultInfo> CheckConnectionAndCreateDbIfNeeded(string connectionString)
        {
            Trace.LogEnter(nameof(DbConnectionTester), nameof(CheckConnectionAndCreateDbIfNeeded));

            // check db and create context
            try
            {
                Trace.LogDebug("try to create db context");
                using (_ = new ModelHelper().GetDBContext(connectionString))
                {
                }
            }
            catch (Exception ex) when (ex is SqlException || ex is DataException)
            {
                Trace.LogError("could not create db context", ex);

                // check connection
                Trace.LogDebug("try to connect to db");

                // The entity connection string wraps a provider string, and that inner SQL Server
                // string is what the plain connections below need.
                var providerConnectionString = new EntityConnectionStringBuilder(connectionString).ProviderConnectionString;
                try
                {
                    using (var connection = new SqlConnection(providerConnectionString))
                    {
                        connection.Open();
                    }

                    // Reaching here means the database opens directly, so the fault lies with the
                    // context, and the first caught exception's message is reported.
                    Trace.LogDebug("could connect to db, but could not create db context");

                    // could connect, but dbcontex could not be created
                    return new List<ValidationStepResultInfo>
                    {
                        new ValidationStepResultInfo(ValidationStep.DBConnectionCheck, ValidationStepResult.success, string.Empty),
                        new ValidationStepResultInfo(ValidationStep.DBContextCreation, ValidationStepResult.fail, ex.Message)
                    };
                }
                catch (SqlException ex1)
                {
                    Trace.LogError("could not connect to db", ex1);

                    // no connection: check db server, create db and try again
                    Trace.LogDebug("try to connect to db server");

                    // Keeps the database name for CreateDatabase, then empties InitialCatalog so
                    // the connection opens the login's default database, which works even when the
                    // named database does not exist yet.
                    var builder = new SqlConnectionStringBuilder(providerConnectionString);
                    var dbName = builder.InitialCatalog;
                    builder.InitialCatalog = string.Empty;
                    builder.MultipleActiveResultSets = false;

                    var connectionStringToCreateDb = builder.ConnectionString;

                    try
                    {
                        using (var connection = new SqlConnection(connectionStringToCreateDb))
                        {
                            connection.Open();
                        }
                    }
                    catch (SqlException ex2)
                    {
                        Trace.LogDebug("could not connect to db server", ex2);
                        // Server unreachable: only the connection entry is returned, so the caller
                        // pads the remaining five steps as skipped.
                        return new List<ValidationStepResultInfo>
                        {
                            new ValidationStepResultInfo(ValidationStep.DBConnectionCheck, ValidationStepResult.fail, ex2.Message)
                        };
                    }

                    try
                    {
                        Trace.LogDebug("try to create database");
                        // Runs only when the server opens but the named database did not; a
                        // SqlException from creation is reported as a context failure after a
                        // successful connection.
                        CreateDatabase(connectionStringToCreateDb, dbName);
                    }
                    catch (SqlException ex3)
                    {
                        Trace.LogError("could not create database; exception: ", ex3);
                        return new List<ValidationStepResultInfo>
                        {
                            new ValidationStepResultInfo(ValidationStep.DBConnectionCheck, ValidationStepResult.success, string.Empty),
                            new ValidationStepResultInfo(ValidationStep.DBContextCreation, ValidationStepResult.fail, ex3.Message)
                        };
                    }

                    try
                    {
                        Trace.LogDebug("try to create db context from newly created database");
                        // Retries with the original entity connection string, which now points at
                        // the freshly created and seeded database.
                        using (_ = new ModelHelper().GetDBContext(connectionString))
                        {
                        }
                    }
                    catch (Exception ex4) when (ex4 is SqlException || ex4 is DataException)
                    {
                        Trace.LogError("could not create db context", ex4);
                        return new List<ValidationStepResultInfo>
                        {
                            new ValidationStepResultInfo(ValidationStep.DBConnectionCheck, ValidationStepResult.success, string.Empty),
                            new ValidationStepResultInfo(ValidationStep.DBContextCreation, ValidationStepResult.fail, ex4.Message)
                        };
                    }
                }
            }

            Trace.LogDebug("OK - could create db context");

            return new List<ValidationStepResultInfo>
            {
                new ValidationStepResultInfo(ValidationStep.DBConnectionCheck, ValidationStepResult.success, string.Empty),
                new ValidationStepResultInfo(ValidationStep.DBContextCreation, ValidationStepResult.success, string.Empty)
            };
        }

        private static void CreateDatabase(string connectionStringToCreateDb, string dbName)
        {
            Trace.LogEnter(nameof(DbConnectionTester), nameof(CreateDatabase));

            // Treats a null name as empty and doubles every closing bracket so the name stays one
            // bracketed identifier; for example ab]c becomes [ab]]c] in the commands below.
            var quotedDbName = (dbName ?? string.Empty).Replace("]", "]]");

            using (SqlConnection connection = new SqlConnection(connectionStringToCreateDb))
            {
                connection.Open();

                var dbCommand = new SqlCommand
                {
                    Connection = connection,
                    CommandType = CommandType.Text,
                    CommandText = "CREATE DATABASE [" + quotedDbName + "]"
                };

                _ = dbCommand.ExecuteNonQuery();

                // Switches this shared connection to the new database; without it the initial
                // script and the insert would run against the database the server connection
                // started in.
                dbCommand.CommandText = "USE [" + quotedDbName + "]";
                _ = dbCommand.ExecuteNonQuery();

                // Runs the embedded initial script on the same connection, which has to create
                // dbo.VERSION for the insert below to succeed.
                SqlScriptExecutor.ExecuteSqlScript(connection, Resources.SpeechService_initial, SqlScriptExecutor.ConnectionCheckType.NoCheck, SqlScriptExecutor.DebugLogType.NoLog); 

                // Stores DBVERSION as the starting version, which CheckDbVersion reads back next;
                // the value is a fixed field, not caller input.
                dbCommand.CommandText = @"INSERT INTO [dbo].[VERSION] ([DbVersion]) VALUES ('" + DBVERSION + @"')";
                _ = dbCommand.ExecuteNonQuery();

                // Empties every SQL Server connection pool in the process so later connections,
                // including the context the caller retries, open new physical connections.
                SqlConnection.ClearAllPools();
            }

            Trace.LogDebug("creating new database succeeded");
        }

        private static List<ValidationStepResultInfo> CheckDbVersion(string connectionString)
        {
            Trace.LogEnter(nameof(DbConnectionTester), nameof(CheckDbVersion));

            // check db
            try
            {
                // A null version yields one failed check entry, a different value yields a passed
                // check plus a failed compatibility entry, and a match yields both as successes.
                // Example: stored "5.0" against "6.0" gives check success and
                // IncompatibleDBVersion fail.
                using (var db = new ModelHelper().GetDBContext(connectionString))
                {
                    var versionRepo = new Common.Service.DataAccess.Repositories.VersionRepository(db);
                    var version = versionRepo.GetDbVersion();
                    // Returning only one entry here leaves IncompatibleDBVersion to be filled as
                    // skipped by the caller.
                    if (version == null)
                    {
                        Trace.LogDebug("version table has no content");
                        return new List<ValidationStepResultInfo>
                        {
                            new ValidationStepResultInfo(ValidationStep.DBVersionCheck, ValidationStepResult.fail, string.Empty)
                        };
                    }

                    // Exact string comparison: "6.0" passes, while "6.00" or "6.0 " with a
                    // trailing space counts as incompatible.
                    if (version != DBVERSION)
                    {
                        Trace.LogDebug("version table has incompatible version, expected:{0}, actual:{1}", DBVERSION, version);
                        return new List<ValidationStepResultInfo>
                        {
                            new ValidationStepResultInfo(ValidationStep.DBVersionCheck, ValidationStepResult.success, string.Empty),
                            new ValidationStepResultInfo(ValidationStep.IncompatibleDBVersion, ValidationStepResult.fail, string.Empty)
                        };
                    }
                }
            }
            catch (Exception ex) when (ex is SqlException || ex is DataException)
            {
                Trace.LogError("error occured when retrieving version table content", ex);
                // A query error fails the check with the exception message and, as in the empty
                // case, leaves the compatibility step to be padded as skipped.
                return new List<ValidationStepResultInfo>
                {
                    new ValidationStepResultInfo(ValidationStep.DBVersionCheck, ValidationStepResult.fail, ex.Message)
                };
            }

            Trace.LogDebug("OK - version is correct");

            return new List<ValidationStepResultInfo>
            {
                new ValidationStepResultInfo(ValidationStep.DBVersionCheck, ValidationStepResult.success, string.Empty),
                new ValidationStepResultInfo(ValidationStep.IncompatibleDBVersion, ValidationStepResult.success, string.Empty)
            };
        }

        private static List<ValidationStepResultInfo> CheckDictationTable(string connectionString)
        {
            Trace.LogEnter(nameof(DbConnectionTester), nameof(CheckDictationTable));

            // check db
            try
            {
                using (var db = new ModelHelper().GetDBContext(connectionString))
                {
                    var dictationRepo = new Common.Service.DataAccess.Repositories.DictationRepository(db);
                    // The returned row is discarded; the stage passes whenever reading the table
                    // raises no SqlException or DataException.
                    dictationRepo.GetFirstDictation();
                }
            }
            catch (Exception ex) when (ex is SqlException || ex is DataException)
            {
                Trace.LogError("dictation table get first dictation failed", ex);
                return new List<ValidationStepResultInfo>
                {
                    new ValidationStepResultInfo(ValidationStep.DBDictationTableReadCheck, ValidationStepResult.fail, ex.Message)
                };
            }

            Trace.LogDebug("OK - dictation table get first dictation succeeded");
            return new List<ValidationStepResultInfo>
            {
                new ValidationStepResultInfo(ValidationStep.DBDictationTableReadCheck, ValidationStepResult.success, string.Empty)
            };
        }

        private static List<ValidationStepResultInfo> CheckSettingsTableInsertUpdate(string connectionString)
        {
            Trace.LogEnter(nameof(DbConnectionTester), nameof(CheckSettingsTableInsertUpdate));

            try
            {
                using (var db = new ModelHelper().GetDBContext(connectionString))
                {
                    var settingRepo = new Common.Service.DataAccess.Repositories.SettingRepository(db);
                    // Writes a new GUID under the key TestSetting on each run, so the stored value
                    // differs every time and the stage shows that saved writes to the table work;
                    // the setting stays in the database afterwards.
                    settingRepo.SetSettingValue("TestSetting", Guid.NewGuid().ToString());
                    settingRepo.SaveChanges();
                }
            }
            catch (Exception ex) when (ex is SqlException || ex is DataException)
            {
                Trace.LogError("settings table insert/update failed", ex);
                return new List<ValidationStepResultInfo>
                {
                    new ValidationStepResultInfo(ValidationStep.DBSettingTableInsertUpdateCheck, ValidationStepResult.fail, ex.Message)
                };
            }

            Trace.LogDebug("OK - settings table insert/update succeeded");

            return new List<ValidationStepResultInfo>
            {
                new ValidationStepResultInfo(ValidationStep.DBSettingTableInsertUpdateCheck, ValidationStepResult.success, string.Empty)
            };
        }

        /// <summary>
        /// Returns a copy of the finished entries followed by one skipped entry for each step from
        /// position stepsDone.Count onward. Example: a version check returning only its failed
        /// entry leaves three entries, so IncompatibleDBVersion, DBDictationTableReadCheck and
        /// DBSettingTableInsertUpdateCheck are added as skipped.
        /// </summary>
        private static List<ValidationStepResultInfo> GetResultWithSkippedSteps(List<ValidationStepResultInfo> stepsDone)
        {
            Trace.LogEnter(nameof(DbConnectionTester), nameof(GetResultWithSkippedSteps));

            List<ValidationStepResultInfo> results = new List<ValidationStepResultInfo>(stepsDone);

            // This order must match the order in which the stages append entries, since padding is
            // decided by count, not by which steps are present.
            var allSteps = new List<ValidationStep>
            {
                ValidationStep.DBConnectionCheck,
                ValidationStep.DBContextCreation,
                ValidationStep.DBVersionCheck,
                ValidationStep.IncompatibleDBVersion,
                ValidationStep.DBDictationTableReadCheck,
                ValidationStep.DBSettingTableInsertUpdateCheck
            };


            for (int i = stepsDone.Count; i < allSteps.Count; i++)
            {
                results.Add(new ValidationStepResultInfo(allSteps[i], ValidationStepResult.skipped, string.Empty));
            }

            return results;
        }
    }
}
