/*
 * Runs a SQL script batch by batch. ExecuteSqlScript splits the text into lines and gathers them
 * until a GO line, then runs each non-empty batch as its own command on the given connection,
 * dropping federation statements along the way. When the caller asks for it,
 * OpenConnectionWithRetry reopens a closed connection before a batch, retrying over short outages.
 */
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Threading;

namespace SpeechService.Impl.Helpers
{
    public static class SqlScriptExecutor
    {
        public enum ConnectionCheckType
        {
            NoCheck,
            TryOpenIfClosed,
        }

        public enum DebugLogType
        {
            NoLog,
            LogDotsDuringExecution,
        }

        public static void ExecuteSqlScript(SqlConnection conn, string command, ConnectionCheckType connectionCheckType = ConnectionCheckType.NoCheck, DebugLogType debugLogType = DebugLogType.NoLog)
        {
            // If the SQL code contains the word 'GO' () that case, the Microsoft .NET SQL Client cannot handle this word correctly
            // (maybe its a bug in .net handler?). In that case, break the SQL code to small pieces at each 'GO' line and execute each piece.
            List<string> sqlLines = command.Split("\n\r".ToArray()).ToList();
            // Splitting on both \n and \r turns each CRLF into an extra empty line, which is
            // harmless. The appended GO makes the text after the last GO line run as well; without
            // it, that final batch would never execute.
            sqlLines.Add("GO");

            StringBuilder sb = new StringBuilder();
            bool doAppend = true;
            bool isNextLineFederated = false;
            foreach (string line in sqlLines)
            {
                // GO must stand alone on its line and match case-sensitively after trimming, so
                // "go" or "GO 5" stays in the SQL text.
                if (line.Trim() == "GO")
                {
                    // doAppend is false when the batch held a CREATE FEDERATION or USE FEDERATION
                    // line; the whole batch, including lines gathered before it, is then
                    // discarded.
                    if (doAppend)
                    {
                        string s = sb.ToString().Trim();
                        {
                            // Batches that are blank after trimming are skipped, so two GO lines
                            // in a row send no empty command.
                            if (!string.IsNullOrWhiteSpace(s))
                            {
                                // The state is checked for each batch, so a connection that closed
                                // between batches is reopened.
                                if (connectionCheckType == ConnectionCheckType.TryOpenIfClosed && conn.State != ConnectionState.Open)
                                {
                                    OpenConnectionWithRetry(conn);
                                }

                                using (SqlCommand sqlCommand = new SqlCommand(s, conn))
                                {
                                    // Each batch may run up to 120 seconds before SqlCommand times
                                    // out.
                                    sqlCommand.CommandTimeout = 120;
                                    sqlCommand.ExecuteNonQuery();
                                }
                            }
                        }
                    }

                    // Reset after every GO, so the federation flags affect only the batch they
                    // appear in.
                    sb.Clear();
                    doAppend = true;
                    isNextLineFederated = false;
                }
                else
                {
                    string lineTrim = line.Trim().ToUpper();
                    // Compared on the trimmed, upper-cased line, so the match ignores case and
                    // leading spaces.
                    if (lineTrim.StartsWith("CREATE FEDERATION") || lineTrim.StartsWith("USE FEDERATION"))
                    {
                        doAppend = false;
                    }
                    else if (lineTrim.StartsWith("FEDERATED ON"))
                    {
                        // From here up to the next GO, ordinary lines are no longer appended,
                        // because only GO clears this flag.
                        isNextLineFederated = true;
                    }
                    else if (!isNextLineFederated)
                    {
                        string l = line;
                        // Example: "CREATE TABLE T (Id int) FEDERATED ON (X = Id)" keeps only
                        // "CREATE TABLE T (Id int) "; the match ignores case but needs the
                        // trailing space.
                        int federatedOnIdx = l.IndexOf("FEDERATED ON ", 0, StringComparison.InvariantCultureIgnoreCase);
                        if (federatedOnIdx >= 0)
                        {
                            l = l.Substring(0, federatedOnIdx);
                        }

                        // AppendLine adds the line break back, since the split removed it.
                        sb.AppendLine(l);
                    }
                }
            }
        }

        public static void OpenConnectionWithRetry(SqlConnection connection)
        {
            // Up to 10 attempts with 500 ms pauses between them, so about 4.5 seconds of sleeping
            // before the last error is rethrown.
            const int maxRetry = 10;
            // Try to open multiple times, because the database is configured for High Availability in cloud environment. And failover/election takes sometime
            // up to 10 sec according to the literature.
            for (int tryToOpenTimes = 0; tryToOpenTimes < maxRetry; tryToOpenTimes++)
            {
                try
                {
                    connection.Open();
                    break;
                }
                catch
                {
                    // The tenth failure rethrows its own exception with its stack intact; earlier
                    // failures are swallowed.
                    if (tryToOpenTimes >= maxRetry - 1)
                    {
                        throw;
                    }

                    Thread.Sleep(500);
                }
            }
        }
    }
}
