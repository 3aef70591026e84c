/*
 * Runs a SQL script against SQL Server from the command line and reports the outcome as the
 * process exit code. The arguments give the server, user, password and database, then either a
 * script file path or inline "/script:" text, then an optional "/scalar" flag and name=value
 * substitutions. A script with several statements runs inside one transaction. The last
 * statement's scalar result is kept.
 */
using System;
using System.Data.SqlClient;
using System.IO;

namespace ExecuteScript
{
    class ExecuteScript
    {
        static int Main(string[] args)
        {
            // Tracks how far the run got: 0 before the argument check, -1 while reading the
            // script, -2 while connecting, -3 and below while executing, and 1 on success. It
            // becomes the exit code when the run fails.
            int status = 0;
            int scalar = 0;
            bool isScalar = false;
            try
            {
                // The outer catch swallows this exception, so missing arguments print "Error 0"
                // and exit with 0.
                if (args.Length < 5) throw new Exception("No valid arguments");
                status = -1;
                string[] parts = args[4].Split(':');
                string script = "";
                if (parts.Length > 1 && (parts[0] == "/script" || parts[0] == "-script"))
                {
                    // Substring(8) strips the eight-character "/script:" or "-script:" prefix. Any
                    // later colons stay in the script, since only parts[0] is checked.
                    script = args[4].Substring(8);
                }
                else
                {
                    StreamReader file = null;
                    try
                    {
                        file = new StreamReader(args[4]);
                        script = file.ReadToEnd();
                    }
                    finally
                    {
                        if (file != null) file.Close();
                    }
                }
                string connectionString = "";
                // An empty user name selects Windows integrated security. Otherwise args[1] and
                // args[2] are sent as UID and password.
                if (args[1].Length == 0)
                    connectionString = string.Format("Data Source={0};Initial Catalog={1};Integrated Security=True", args[0], args[3]);
                else
                    connectionString = string.Format("UID={0};database={3};server={1};password={2}", args[1], args[0], args[2], args[3]);
                SqlConnection conn = null;
                SqlCommand cmd = null;
                SqlTransaction transaction = null;
                try
                {
                    status = -2;
                    conn = new SqlConnection(connectionString);
                    conn.Open();
                    
                    cmd = new SqlCommand();
                    cmd.Connection = conn;
                    
                    status = -3;

                    // "/scalar" is recognised only as the sixth argument.
                    isScalar = args.Length >= 6 && args[5] == "/scalar";

                    for (int i = isScalar ? 6 : 5;  i < args.Length; i++)
                    {
                        // Splitting on '=' or ' ' means "A=B" replaces every occurrence of A with
                        // B in the script text. Arguments that split into any other count, such as
                        // "A=B C", are ignored.
                        string[] nameValue = args[i].Split(new char[] { '=', ' ' });
                        if (nameValue.Length != 2) continue;
                        script = script.Replace(nameValue[0], nameValue[1]);
                    }

                    // Every ';' splits, including one inside a string literal; a trailing ';'
                    // yields a final empty statement, which is skipped.
                    string[] statements = script.Split(new char[] { ';' });
                    if (statements.Length > 1)
                    {
                        transaction = cmd.Connection.BeginTransaction();
                        cmd.Transaction = transaction;
                        for (int i = 0; i < statements.Length; i++)
                        {
                            if (statements[i].Length == 0) continue;
                            cmd.CommandText = statements[i];
                            // Each executed statement lowers status by one, so a failure in the
                            // third statement exits with -6.
                            status--;
                            scalar = Convert.ToInt32(cmd.ExecuteScalar());
                        }

                        transaction.Commit();
                    }
                    else
                    {
                        // A script with no ';' runs without a transaction.
                        cmd.CommandText = statements[0];
                        status--;
                        scalar = Convert.ToInt32(cmd.ExecuteScalar());
                    }

                    status = 1;
                }
                catch (Exception)
                {
                    // Rolling back undoes every statement already run. The rethrow leaves status
                    // at its negative failure value.
                    if (transaction != null) transaction.Rollback();
                    throw;
                }
                finally
                {
                    if (conn != null && cmd.Connection.State == System.Data.ConnectionState.Open)
                        cmd.Connection.Close();
                }
            }
            catch(Exception)
            {
            }

            if (isScalar && status == 1)
            {
                Console.WriteLine("returned {0}", scalar);
                // With /scalar, the result becomes the exit code; for example, a count of 3 exits
                // with 3.
                return scalar;
            }
            else
            {
                if (status == 1)
                    Console.WriteLine("The script is executed successfully");
                else
                    Console.WriteLine("Error {0}", status); 
                return status;
            }
        }
    }
}
