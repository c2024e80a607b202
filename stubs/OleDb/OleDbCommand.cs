// Stand-in for the Jet OLE DB provider: commands. The Jet SQL the service sends is rewritten for
// SQLite (see JetSql) and its parameters are bound by position, as Jet bound them.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { Integer = 3, Currency = 6, Date = 7, Boolean = 11, VarChar = 200, VarWChar = 202, LongVarWChar = 203 }

    public sealed class OleDbCommand : DbCommand
    {
        private readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand() { }

        public OleDbCommand(string commandText) { CommandText = commandText; }

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get; set; }
        /// <summary>
        /// The library defaults CommandTimeout to 30 seconds. Here it starts at 0 and is never
        /// passed to the SQLite command.
        /// </summary>
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// CommandType is stored but ignored, and every command runs as text. The library also runs
        /// StoredProcedure and TableDirect commands.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        /// <summary>
        /// In System.Data.OleDb, DesignTimeVisible defaults to true and UpdatedRowSource to Both;
        /// here they start as false and None.
        /// </summary>
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OleDbConnection Connection { get; set; }
        public new OleDbParameterCollection Parameters => parameters;

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (OleDbConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection => parameters;
        /// <summary>
        /// The transaction is kept but never given to the SQLite command, unlike the library, where
        /// the command runs inside it.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel and Prepare do nothing here. In the library, Prepare prepares the command on the
        /// provider and Cancel tries to stop a running command.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }

        private SqliteCommand Build()
        {
            if (Connection == null || Connection.Inner == null)
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection.");
            var values = new List<object>();
            foreach (OleDbParameter p in parameters) values.Add(p.Value);
            // The library passes CommandText to the provider unchanged. Here it is rewritten by
            // JetSql.Translate, and each value goes through BindValue, so a string such as
            // "1.234,50" is bound as the number 1234.5 rather than as text.
            var command = new SqliteCommand(JetSql.Translate(CommandText), Connection.Inner);
            for (int i = 0; i < values.Count; i++)
                command.Parameters.Add(new SqliteParameter("@p" + i, JetSql.BindValue(values[i])));
            return command;
        }

        public new OleDbDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }

        public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            using (var command = Build())
            using (var reader = command.ExecuteReader())
                return new OleDbDataReader(reader, CommandText, (behavior & CommandBehavior.KeyInfo) != 0 ? Connection.Inner : null);
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }

        public override int ExecuteNonQuery()
        {
            using (var command = Build()) return command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteReader())
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
        }
    }

    /// <summary>What Jet accepted and SQLite does not, rewritten on the final SQL text.</summary>
    internal static class JetSql
    {
        private static readonly Regex Literal = new Regex(@"'(?:[^']|'')*'", RegexOptions.Compiled);
        private static readonly Regex Top = new Regex(@"^\s*select\s+(top\s+(\d+)\s+)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly Regex ItalianNumber = new Regex(@"^-?(\d{1,3}(\.\d{3})+|\d+)(,\d+)?$", RegexOptions.Compiled);

        /// <summary>Text such as '0,00', '12,5' or '1.234,50' that Jet read as a number under it-IT.</summary>
        internal static bool IsItalianNumber(string text)
        {
            return ItalianNumber.IsMatch(text) && (text.Contains(",") || text.Contains("."));
        }

        internal static double ParseItalianNumber(string text)
        {
            return double.Parse(text.Replace(".", "").Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        internal static object BindValue(object value)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (value is string && IsItalianNumber((string)value)) return ParseItalianNumber((string)value);
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is decimal) return (double)(decimal)value;
            if (value is bool) return (bool)value ? -1 : 0;
            return value;
        }

        internal static string Translate(string sql)
        {
            var output = new StringBuilder();
            int position = 0, parameter = 0;
            // SELECT TOP n … is SELECT … LIMIT n for SQLite.
            Match top = Top.Match(sql);
            if (top.Success)
                sql = sql.Remove(top.Groups[1].Index, top.Groups[1].Length).TrimEnd(' ', '\t', '\r', '\n', ';') + " LIMIT " + top.Groups[2].Value;
            foreach (Match literal in Literal.Matches(sql))
            {
                output.Append(TranslateCode(sql.Substring(position, literal.Index - position), ref parameter));
                string text = literal.Value.Substring(1, literal.Length - 2);
                output.Append(IsItalianNumber(text) ? ParseItalianNumber(text).ToString(CultureInfo.InvariantCulture) : literal.Value);
                position = literal.Index + literal.Length;
            }
            output.Append(TranslateCode(sql.Substring(position), ref parameter));
            return output.ToString();
        }

        private static string TranslateCode(string code, ref int parameter)
        {
            code = Regex.Replace(code, @"\bDELETE\s+\*\s+FROM\b", "DELETE FROM", RegexOptions.IgnoreCase);
            code = code.Replace("&", "||");
            code = Regex.Replace(code, @"\bdate\s*\(\s*\)", "'" + DateTime.Today.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"#(\d{1,2})[/.-](\d{1,2})[/.-](\d{4})(?:\s+(\d{1,2})[.:](\d{2})(?:[.:](\d{2}))?)?#", m =>
                string.Format("'{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}'", m.Groups[3].Value, int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value),
                    m.Groups[4].Success ? int.Parse(m.Groups[4].Value) : 0, m.Groups[5].Success ? int.Parse(m.Groups[5].Value) : 0, m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : 0));
            // A constant in GROUP BY is a column ordinal for SQLite; for Jet it grouped nothing.
            code = Regex.Replace(code, @"(\bgroup\s+by\b[^;]*?),\s*\d+\s*(?=,|$|\border\b|\bhaving\b)", "$1", RegexOptions.IgnoreCase);
            int next = parameter;
            code = Regex.Replace(code, @"\?|(?<![\w@])@\w+", m => "@p" + next++);
            parameter = next;
            return code;
        }
    }

    public sealed class OleDbParameter : DbParameter
    {
        public OleDbParameter() { }

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public OleDbType OleDbType { get; set; } = OleDbType.VarWChar;
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override int Size { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        private readonly List<OleDbParameter> items = new List<OleDbParameter>();

        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new OleDbParameter(parameterName, value);
            items.Add(parameter);
            return parameter;
        }

        public OleDbParameter Add(string parameterName, OleDbType type, int size)
        {
            var parameter = new OleDbParameter { ParameterName = parameterName, OleDbType = type, Size = size };
            items.Add(parameter);
            return parameter;
        }

        public override int Add(object value) { items.Add((OleDbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((OleDbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override int Count => items.Count;
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        public override int IndexOf(object value) { return items.IndexOf((OleDbParameter)value); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { items.Insert(index, (OleDbParameter)value); }
        public override void Remove(object value) { items.Remove((OleDbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (OleDbParameter)value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = (OleDbParameter)value; }
        public override object SyncRoot => items;
    }
}
