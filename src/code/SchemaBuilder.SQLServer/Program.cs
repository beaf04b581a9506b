/*
 * Parses the command line into Arguments and, on success, uses DbUp to apply the SQL scripts
 * embedded in this assembly. It then turns the outcome into an exit code: 0 on success, -1 when
 * the upgrade fails, and 1 on a parse error.
 */
using System;
using CommandLine;
using DbUp;
using System.Reflection;
using System.Collections.Generic;

namespace Pririvia.SchemaBuilder.SQLServer
{
    class Program
    {
        static int RunOptionsAndReturnExitCode(Arguments args)
        {
            string connection;
            if (args.IntegratedSecurity)
            {
                Console.WriteLine("using integrated security");
                connection = $"Server={args.DefaultServerName}; Database={args.Database}; Trusted_Connection=True;";
            }
            else
            {
                Console.WriteLine("using database security");
                connection = $"Server={args.DefaultServerName}; Database={args.Database}; User={args.Username}; Password={args.Password}";
            }

            // DbUp records applied scripts in the journal table and skips them on later runs. Each
            // schema user gets its own table, and the SchemaUser variable is substituted into the
            // scripts.
            var result = DeployChanges.To
                .SqlDatabase(connection)
                .WithVariable("SchemaUser", args.SchemaUser)
                .WithScriptsEmbeddedInAssembly(Assembly.GetExecutingAssembly())
                .JournalToSqlTable("dbo", "Schema_" + args.SchemaUser)
                .LogToConsole()
                .Build()
                .PerformUpgrade();

            if (!result.Successful)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(result.Error);
                Console.ResetColor();
                return -1;
            }

            Console.ForegroundColor = ConsoleColor.Green;

            Console.WriteLine("Success!");
            Console.ResetColor();
            return 0;
        }

        /// <summary>
        /// Prints only each error's tag, not a full message.
        /// </summary>
        static int HandleParseError(IEnumerable<Error> errors)
        {
            Console.ForegroundColor = ConsoleColor.Red;
            foreach (var error in errors)
            {
                Console.WriteLine(error.Tag);
            }
            Console.ResetColor();
            return 1;
        }

        /// <summary>
        /// MapResult calls exactly one handler and returns its exit code.
        /// </summary>
        static int Main(string[] args)
        {
            return Parser.Default
                .ParseArguments<Arguments>(args)
                .MapResult(RunOptionsAndReturnExitCode, HandleParseError);
        }
    }

}
