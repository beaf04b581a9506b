/*
 * Defines the command-line options that select the SQL Server instance, database, login and schema
 * user for an upgrade run. Any option left unset takes its declared default.
 */
using CommandLine;

namespace Pririvia.SchemaBuilder.SQLServer
{
    public class Arguments
    {
        #region Public Properties

        [Option('v', "verbose", HelpText = "Prints all messages to standard output.", Default = false)]
        public bool Verbose { get; set; }

        /// <summary>
        /// When true, Windows authentication is used and Username and Password are ignored.
        /// </summary>
        [Option("is", HelpText = "Integrated security enable.", Default = false)]
        public bool IntegratedSecurity { get; set; }

        /// <summary>
        /// Also names the journal table, so the default gives dbo.Schema_PririVia.
        /// </summary>
        [Option('c', "schema", HelpText = "Schema user for the interface database", Default = @"PririVia")]
        public string SchemaUser { get; set; }

        [Option('h', "server", HelpText = "Default server name", Default = @"localhost")]
        public string DefaultServerName { get; set; }

        [Option('d', "database", HelpText = "Default database name", Default = @"PririviaDb")]
        public string Database { get; set; }

        /// <summary>
        /// Has no default and is read only when integrated security is off.
        /// </summary>
        [Option('u', "user", HelpText = "User login name")]
        public string Username { get; set; }

        [Option('p', "password", HelpText = "User login password")]
        public string Password { get; set; }

        #endregion Public Properties
    }
}
