// Stand-in for the Jet OLE DB provider (Microsoft Access database): the System.Data.OleDb classes
// this service uses, compiled into the web application in place of Mono's, which throw
// "OleDb is not implemented". The work is handed to SQLite through Mono.Data.Sqlite; the Jet
// connection string is kept and its Data Source names the SQLite file.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : DbConnection
    {
        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(JetVal));
        }

        private string connectionString = string.Empty;
        internal SqliteConnection Inner;

        public OleDbConnection() { }

        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? string.Empty; }
        }

        public override string Database => string.Empty;

        public override string DataSource
        {
            get
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                object file;
                return builder.TryGetValue("Data Source", out file) ? Path.GetFullPath(file.ToString().Replace('\\', Path.DirectorySeparatorChar)) : string.Empty;
            }
        }

        /// <summary>
        /// A fixed version text, given even while the connection is closed; System.Data.OleDb asks
        /// the provider and throws InvalidOperationException on a closed connection.
        /// </summary>
        public override string ServerVersion => "04.00.0000";

        public override ConnectionState State => Inner == null ? ConnectionState.Closed : ConnectionState.Open;

        public override void Open()
        {
            if (Inner != null) throw new InvalidOperationException("The connection is already open.");
            string file = DataSource;
            if (!File.Exists(file)) throw new OleDbException("Could not find file '" + file + "'.");
            var sqlite = new SqliteConnection("Data Source=" + file + ";Version=3;");
            sqlite.Open();
            using (var pragma = new SqliteCommand("PRAGMA busy_timeout=30000", sqlite)) pragma.ExecuteNonQuery();
            Inner = sqlite;
        }

        public override void Close()
        {
            if (Inner == null) return;
            Inner.Dispose();
            Inner = null;
        }

        public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }

        /// <summary>
        /// Transactions are refused here, while System.Data.OleDb's BeginTransaction starts one on
        /// the provider.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { throw new NotSupportedException(); }

        protected override DbCommand CreateDbCommand() { return new OleDbCommand(null, this); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }
    }

    public sealed class OleDbException : DbException
    {
        /// <summary>
        /// Only a message is carried; System.Data.OleDb's OleDbException has no public constructor
        /// and lists the provider's errors in Errors.
        /// </summary>
        public OleDbException(string message) : base(message) { }
    }

    /// <summary>Jet's VAL(): the leading number of a text, blanks skipped, as a Double; NULL stays NULL.</summary>
    [SqliteFunction(Name = "VAL", Arguments = 1, FuncType = FunctionType.Scalar)]
    internal class JetVal : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            object arg = args[0];
            if (arg == null || arg is DBNull) return DBNull.Value;
            if (!(arg is string)) return Convert.ToDouble(arg, Globalization.CultureInfo.InvariantCulture);
            string text = ((string)arg).Replace(" ", "").Replace("\t", "");
            if (text.StartsWith("&H", StringComparison.OrdinalIgnoreCase) || text.StartsWith("&O", StringComparison.OrdinalIgnoreCase))
            {
                int radix = char.ToUpperInvariant(text[1]) == 'H' ? 16 : 8;
                long number = 0;
                foreach (char c in text.Substring(2))
                {
                    int digit = Uri.IsHexDigit(c) ? Convert.ToInt32(c.ToString(), 16) : 99;
                    if (digit >= radix) break;
                    number = number * radix + digit;
                }
                return (double)number;
            }
            var match = Text.RegularExpressions.Regex.Match(text, @"^[+-]?(\d+\.?\d*|\.\d+)([eEdD][+-]?\d+)?");
            double value;
            return match.Success && double.TryParse(match.Value.Replace('d', 'e').Replace('D', 'e'), Globalization.NumberStyles.Float, Globalization.CultureInfo.InvariantCulture, out value) ? value : 0d;
        }
    }
}
