// Stand-in for the Jet OLE DB provider: the reader and the data adapter. A reader holds its rows
// in memory, so several readers and writes can be open on one connection; values come back with
// the CLR types Jet gave (Int32, Decimal for money, DateTime, String).
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public sealed class OleDbDataReader : DbDataReader
    {
        private static readonly Regex IsoDate = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}(\.\d+)?$", RegexOptions.Compiled);
        private static readonly Regex SingleTable = new Regex(@"^\s*select\s.+?\sfrom\s+\[?(\w+)\]?(\s+(as\s+)?\w+)?\s*(\bwhere\b.*|\border\s+by\b.*)?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex NotSingleTable = new Regex(@"\b(join|group\s+by|union|sum|count|min|max|distinct)\b|\bfrom\s+\w+(\s+\w+)?\s*,", RegexOptions.IgnoreCase);

        private readonly string[] names;
        private readonly Type[] types;
        private readonly List<object[]> rows = new List<object[]>();
        private readonly DataTable schema;
        private readonly int recordsAffected;
        private int current = -1;
        private bool closed;

        internal OleDbDataReader(SqliteDataReader reader, string sql, SqliteConnection connection)
        {
            int count = reader.FieldCount;
            names = new string[count];
            types = new Type[count];
            var declared = new string[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = reader.GetName(i);
                declared[i] = (reader.GetDataTypeName(i) ?? string.Empty).ToUpperInvariant();
            }
            while (reader.Read())
            {
                var row = new object[count];
                for (int i = 0; i < count; i++)
                {
                    object value;
                    // Mono.Data.Sqlite reads a REAL column as a Single (the stored value is a double)
                    // and fails on text that its declared type does not take: that stays text.
                    try { value = reader.GetValue(i); if (value is float) value = reader.GetDouble(i); }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidCastException) { value = reader.GetString(i); }
                    row[i] = JetValue(value, declared[i]);
                }
                rows.Add(row);
            }
            recordsAffected = reader.RecordsAffected;
            // Jet gives each column the one type it is declared with. Here the type is that of the
            // column's non-null values, or the declared one when every value is null or there are
            // no rows. A column that mixes types becomes String, with each value written in the
            // current culture, so 3 and 2.5 give "3" and "2,5" under a comma-decimal culture.
            for (int i = 0; i < count; i++)
            {
                Type type = null;
                foreach (object[] row in rows)
                {
                    if (row[i] is DBNull) continue;
                    if (type == null) type = row[i].GetType();
                    else if (type != row[i].GetType()) { type = typeof(string); break; }
                }
                types[i] = type ?? DeclaredType(declared[i]);
                if (types[i] == typeof(string))
                    foreach (object[] row in rows)
                        if (!(row[i] is DBNull)) row[i] = Convert.ToString(row[i], CultureInfo.CurrentCulture);
            }
            schema = BuildSchema(sql, connection);
        }

        private static object JetValue(object value, string declared)
        {
            if (value == null) return DBNull.Value;
            if (value is long)
            {
                long number = (long)value;
                return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
            }
            if (value is double)
            {
                if (declared.Contains("DOUBLE") || declared.Contains("FLOAT")) return value;
                try { return (decimal)(double)value; } catch (OverflowException) { return value; }
            }
            // Text is a date only in a column declared DATE/TIME or in a computed one (MAX(DATA), Date()).
            if (value is string && (declared.Length == 0 || DeclaredType(declared) == typeof(DateTime)) && IsoDate.IsMatch((string)value))
                return DateTime.ParseExact(((string)value).Substring(0, 19), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return value;
        }

        private static Type DeclaredType(string declared)
        {
            if (declared.Contains("INT")) return typeof(int);
            if (declared.Contains("DOUBLE") || declared.Contains("FLOAT")) return typeof(double);
            if (declared.Contains("REAL") || declared.Contains("NUM")) return typeof(decimal);
            if (declared.Contains("DATE") || declared.Contains("TIME")) return typeof(DateTime);
            return typeof(string);
        }

        /// <summary>
        /// The schema a DataAdapter reads: with key information (connection given, as AddWithKey asks),
        /// a key only for the primary key of a single-table query.
        /// </summary>
        private DataTable BuildSchema(string sql, SqliteConnection connection)
        {
            string keyColumn = null;
            Match single = SingleTable.Match(sql ?? string.Empty);
            if (connection != null && single.Success && !NotSingleTable.IsMatch(sql))
            {
                var keys = new List<string>();
                using (var pragma = new SqliteCommand("PRAGMA table_info(" + single.Groups[1].Value + ")", connection))
                using (var info = pragma.ExecuteReader())
                    while (info.Read())
                        if (Convert.ToInt32(info["pk"]) > 0) keys.Add(info["name"].ToString());
                if (keys.Count == 1) keyColumn = keys[0];
            }
            // Thirteen columns only, with ColumnSize always -1; System.Data.OleDb's schema table
            // also holds NumericPrecision, NumericScale, ProviderType and more from the provider.
            var table = new DataTable("SchemaTable");
            foreach (var column in new[] { "ColumnName", "BaseColumnName", "BaseTableName" }) table.Columns.Add(column, typeof(string));
            foreach (var column in new[] { "ColumnOrdinal", "ColumnSize" }) table.Columns.Add(column, typeof(int));
            table.Columns.Add("DataType", typeof(Type));
            foreach (var column in new[] { "IsKey", "IsUnique", "AllowDBNull", "IsReadOnly", "IsAutoIncrement", "IsLong", "IsRowVersion" })
                table.Columns.Add(column, typeof(bool));
            for (int i = 0; i < names.Length; i++)
            {
                bool key = keyColumn != null && string.Equals(names[i], keyColumn, StringComparison.OrdinalIgnoreCase);
                table.Rows.Add(names[i], names[i], key ? single.Groups[1].Value : null, i, -1, types[i], key, key, !key, false, key, false, false);
            }
            return table;
        }

        public override DataTable GetSchemaTable() { return schema; }
        public override bool Read() { return !closed && ++current < rows.Count; }
        public override bool NextResult() { return false; }
        public override void Close() { closed = true; }
        public override bool IsClosed => closed;
        public override bool HasRows => rows.Count > 0;
        public override int RecordsAffected => recordsAffected;
        public override int Depth => 0;
        public override int FieldCount => names.Length;
        public override string GetName(int ordinal) { return names[ordinal]; }
        public override Type GetFieldType(int ordinal) { return types[ordinal]; }
        /// <summary>
        /// Gives the CLR type name, such as Int32, where System.Data.OleDb gives the OLE DB one,
        /// such as DBTYPE_I4.
        /// </summary>
        public override string GetDataTypeName(int ordinal) { return types[ordinal].Name; }

        public override int GetOrdinal(string name)
        {
            int index = Array.FindIndex(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (index < 0) throw new IndexOutOfRangeException(name);
            return index;
        }

        public override object GetValue(int ordinal)
        {
            if (current < 0 || current >= rows.Count) throw new InvalidOperationException("No data exists for the row/column.");
            return rows[current][ordinal];
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, names.Length);
            Array.Copy(rows[current], values, count);
            return count;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override bool IsDBNull(int ordinal) { return GetValue(ordinal) is DBNull; }
        /// <summary>
        /// The typed getters convert with Convert, so GetInt32 on a Decimal 2.5 gives 2, where
        /// System.Data.OleDb throws InvalidCastException unless the value already has that type.
        /// </summary>
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return (Guid)GetValue(ordinal); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
        /// <summary>
        /// Streaming reads are refused here; System.Data.OleDb copies binary and text data into the
        /// buffer.
        /// </summary>
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { throw new NotSupportedException(); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { throw new NotSupportedException(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
    }

    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public new OleDbCommand SelectCommand
        {
            get { return (OleDbCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }
    }
}
