/*
 * Command-line tool that opens one SQL Server connection and acts on its arguments in the order
 * given: script files, inline --sql text and --scalar queries. Arguments are read twice, first for
 * the connection options and then for everything else, so connection options may appear anywhere.
 * Scripts and --sql text go through RunBatches, which splits at GO lines and runs each batch. A
 * failing batch is wrapped in BatchException with its source and starting line, and Main prints
 * the server's errors and returns 1.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TALLENEX.GalveVo.Database
{
    /// <summary>
    /// Runs T-SQL against a SQL Server the way sqlcmd does: each script is cut into batches at lines that hold only
    /// GO, and the batches run in order; the first error stops the run (exit code 1).
    ///   SchemaLoader [--server 127.0.0.1] [--database GalveVo] [--user sa] [--password x] [--param @name value] [--sql text] [--scalar text] file.sql ...
    /// --scalar prints the first value of the first row (nothing for no row or NULL). --param gives the later --sql
    /// batches a parameter; the value - reads it as one line from standard input.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Matches a line holding only GO, in any case, with optional spaces or tabs around it; the
        /// lookahead stops before an optional \r and the line end, so Split removes only the GO
        /// text and both line breaks stay in the pieces. "GO 2" is not matched.
        /// </summary>
        private static readonly Regex GoLine = new Regex(@"^[ \t]*GO[ \t]*(?=\r?$)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        public static int Main(string[] args)
        {
            // Defaults for options not given; the first loop only overwrites these.
            string server = "127.0.0.1", database = "master", user = "sa", password = "sa";
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            try
            {
                // Arguments other than the four options are passed over here; each option takes
                // the next argument as its value.
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--server": server = args[++i]; break;
                        case "--database": database = args[++i]; break;
                        case "--user": user = args[++i]; break;
                        case "--password": password = args[++i]; break;
                    }
                }
                builder.DataSource = server;
                builder.InitialCatalog = database;
                builder.UserID = user;
                builder.Password = password;
                builder.Pooling = false;
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                {
                    // PRINT output and other informational messages from the server are echoed to
                    // standard output.
                    connection.InfoMessage += (sender, e) => Console.WriteLine(e.Message);
                    connection.Open();
                    for (int i = 0; i < args.Length; i++)
                    {
                        switch (args[i])
                        {
                            // These values were used in the first pass; skipping them keeps them
                            // from being taken as file names.
                            case "--server": case "--database": case "--user": case "--password":
                                i++;
                                break;
                            case "--param":
                                // A later --param with the same name replaces the earlier value;
                                // the value - reads one line from standard input instead.
                                parameters[args[i + 1]] = args[i + 2] == "-" ? Console.In.ReadLine() : args[i + 2];
                                i += 2;
                                break;
                            case "--sql":
                                // A --sql batch receives every parameter collected so far, so a
                                // --param must come before the --sql that uses it.
                                RunBatches(connection, args[++i], "--sql", parameters);
                                break;
                            case "--scalar":
                                // Runs without parameters and with the default command timeout;
                                // ExecuteScalar yields null for no rows and DBNull for a NULL
                                // value, and both print nothing.
                                using (SqlCommand command = new SqlCommand(args[++i], connection))
                                {
                                    object value = command.ExecuteScalar();
                                    if (value != null && !(value is DBNull))
                                        Console.WriteLine(value);
                                }
                                break;
                            default:
                                Console.WriteLine("Running " + args[i]);
                                // Any other argument is a script path read as UTF-8; it gets an
                                // empty parameter set, so --param values never reach files.
                                RunBatches(connection, File.ReadAllText(args[i], Encoding.UTF8), args[i], new Dictionary<string, string>());
                                break;
                        }
                    }
                }
                return 0;
            }
            catch (SqlException e)
            {
                // Errors from opening the connection or from --scalar arrive here unwrapped, with
                // no batch location.
                foreach (SqlError error in e.Errors)
                    Console.Error.WriteLine("Msg " + error.Number + ", Level " + error.Class + ", State " + error.State + ", Line " + error.LineNumber + ": " + error.Message);
                return 1;
            }
            catch (BatchException e)
            {
                Console.Error.WriteLine(e.Message);
                foreach (SqlError error in e.Inner.Errors)
                    Console.Error.WriteLine("Msg " + error.Number + ", Level " + error.Class + ", State " + error.State + ", Procedure " + error.Procedure + ", Line " + error.LineNumber + ": " + error.Message);
                return 1;
            }
        }

        private static void RunBatches(SqlConnection connection, string script, string source, Dictionary<string, string> parameters)
        {
            string[] batches = GoLine.Split(script);
            int line = 1;
            foreach (string batch in batches)
            {
                // Whitespace-only pieces, such as the one after a trailing GO, are skipped but
                // still counted for line numbers below.
                if (batch.Trim().Length > 0)
                {
                    using (SqlCommand command = new SqlCommand(batch, connection))
                    {
                        // 0 lets a batch run with no time limit.
                        command.CommandTimeout = 0;
                        foreach (KeyValuePair<string, string> parameter in parameters)
                            command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SqlException e)
                        {
                            throw new BatchException(source + ": the batch starting at line " + line + " failed.", e);
                        }
                    }
                }
                line += batch.Split('\n').Length - 1;
            }
        }

        /// <summary>
        /// Carries the failed SqlException beside a message naming the source and batch start line,
        /// so Main can print both.
        /// </summary>
        private class BatchException : Exception
        {
            public readonly SqlException Inner;

            public BatchException(string message, SqlException inner)
                : base(message)
            {
                this.Inner = inner;
            }
        }
    }
}
