using System;
using System.Data.SqlClient;

namespace time.track.logic
{
    /// <summary>
    /// Entry point of the business layer for one client: holds the connection settings and the
    /// DbMethods, Parameters and Core objects that the service works through.
    /// </summary>
    public class Logic
    {
        public DbMethods DbMethods { get; set; }
        public Parameters Parameters { get; set; }
        public Core Core { get; set; }

        public string ClientId { get; set; }
        public string ConnectionString { get; set; }
        public bool UseCloud { get; set; }
        public string PathToExecutable { get; set; }
        public string Language { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// In cloud mode each client works on its own database, named by its client id: the
        /// connection string's Initial Catalog is replaced by clientId.
        /// </summary>
        public Logic(string userName, string clientId, string password, bool isWebApplication, string connectionString,
                     bool useCloud, string pathToExecutable, string language, string version)
        {
            ClientId = clientId;
            UseCloud = useCloud;
            PathToExecutable = pathToExecutable;
            Language = language;
            Version = version;

            if (useCloud)
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
                builder.InitialCatalog = clientId;
                ConnectionString = builder.ConnectionString;
            }
            else
            {
                ConnectionString = connectionString;
            }

            DbMethods = new DbMethods(this);
            Parameters = new Parameters(this);
            Core = new Core(this);
        }
    }
}
