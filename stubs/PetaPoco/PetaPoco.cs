// Stand-in for PetaPoco, the micro-ORM (not served by the package registry here): only the members
// this service calls, working through the OleDb classes on the named connection string. Rows come
// back as dynamic objects with case-insensitive members (DBNull as null) or as POCOs filled by
// property name.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.OleDb;
using System.Dynamic;
using System.Reflection;
using System.Text.RegularExpressions;

namespace PetaPoco
{
    public class Sql
    {
        public Sql(string sql, params object[] args)
        {
            SQL = sql;
            Arguments = args;
        }

        public string SQL { get; }
        public object[] Arguments { get; }
    }

    public class Database
    {
        private readonly string connectionStringName;

        public Database(string connectionStringName)
        {
            this.connectionStringName = connectionStringName;
        }

        private OleDbCommand CreateCommand(OleDbConnection connection, string sql, object[] args)
        {
            var command = new OleDbCommand(sql, connection);
            // One positional parameter for each @n in the text, in the order they appear.
            foreach (Match placeholder in Regex.Matches(sql, @"@(\d+)"))
                command.Parameters.AddWithValue(placeholder.Value, args[int.Parse(placeholder.Groups[1].Value)]);
            return command;
        }

        private OleDbConnection OpenConnection()
        {
            var connection = new OleDbConnection(ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString);
            connection.Open();
            return connection;
        }

        public int Execute(string sql, params object[] args)
        {
            using (var connection = OpenConnection())
                return CreateCommand(connection, sql, args).ExecuteNonQuery();
        }

        public List<T> Fetch<T>(string sql, params object[] args)
        {
            var list = new List<T>();
            using (var connection = OpenConnection())
            using (var reader = CreateCommand(connection, sql, args).ExecuteReader())
                while (reader.Read())
                    list.Add(Map<T>(reader));
            return list;
        }

        public T FirstOrDefault<T>(string sql, params object[] args)
        {
            // Every row is read before the first is kept, while PetaPoco's FirstOrDefault stops
            // after the first.
            List<T> rows = Fetch<T>(sql, args);
            return rows.Count > 0 ? rows[0] : default(T);
        }

        public T FirstOrDefault<T>(Sql sql)
        {
            return FirstOrDefault<T>(sql.SQL, sql.Arguments);
        }

        private static T Map<T>(OleDbDataReader reader)
        {
            if (typeof(T) == typeof(object))
            {
                var row = new Row();
                for (int i = 0; i < reader.FieldCount; i++)
                    row.Values[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                return (T)(object)row;
            }
            var poco = (T)Activator.CreateInstance(typeof(T), true);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                PropertyInfo property = typeof(T).GetProperty(reader.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || reader.IsDBNull(i)) continue;
                Type target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                property.SetValue(poco, Convert.ChangeType(reader.GetValue(i), target));
            }
            return poco;
        }

        /// <summary>
        /// Members can only be read; PetaPoco gives an ExpandoObject, which also takes new members
        /// and casts to IDictionary&lt;string, object&gt;.
        /// </summary>
        private class Row : DynamicObject
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            public override bool TryGetMember(GetMemberBinder binder, out object result)
            {
                return Values.TryGetValue(binder.Name, out result);
            }

            public override IEnumerable<string> GetDynamicMemberNames() { return Values.Keys; }
        }
    }
}
