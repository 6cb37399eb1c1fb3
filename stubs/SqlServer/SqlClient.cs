// Stand-in for Microsoft SQL Server and its System.Data.SqlClient provider, which can't run here.
// It offers the SqlClient members that DBAccess calls and carries out their T-SQL on SQLite
// (Mono.Data.Sqlite), translating only what SQLite lacks. Its Main works as "sqlcmd -d DB -i FILE".
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Mono.Data.Sqlite;

namespace System.Data
{
    public enum SqlDbType { BigInt, Bit, DateTime, Decimal, Int, VarBinary, VarChar }
}

namespace System.Data.SqlClient
{
    public class SqlConnection
    {
        internal SqliteConnection m_Connection;

        /// <param name="connectionString">SQL Server connection string; its Database names the SQLite file</param>
        public SqlConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // Only the Database key is read, as the SQLite file name. Server, user and password
            // are ignored, whereas the real SqlConnection uses them to reach a server.
            m_Connection = new SqliteConnection(string.Format("Data Source={0};Version=3;Default Timeout=30", builder["Database"]));
        }

        public void Open() { m_Connection.Open(); }

        public void Close() { m_Connection.Close(); }
    }

    public class SqlParameter
    {
        public SqlParameter(string name) { ParameterName = name; }

        public string ParameterName { get; private set; }

        public object Value { get; set; }
    }

    public class SqlParameterCollection : List<SqlParameter>
    {
        /// <summary>
        /// The SqlDbType is ignored and the value is passed on untyped, unlike SqlClient, which
        /// records the type on the parameter.
        /// </summary>
        public SqlParameter Add(string name, SqlDbType type)
        {
            SqlParameter p = new SqlParameter(name);
            Add(p);
            return p;
        }

        public SqlParameter this[string name]
        {
            // A name that is not in the collection gives null in this stub, unlike SqlClient,
            // which throws an IndexOutOfRangeException.
            get { return Find(p => p.ParameterName == name); }
        }
    }

    public class SqlCommand
    {
        private static readonly RegexOptions I = RegexOptions.IgnoreCase;
        private readonly SqlConnection m_Connection;
        private readonly string m_Text;

        public SqlCommand(string text, SqlConnection conn)
        {
            m_Text = text;
            m_Connection = conn;
            Parameters = new SqlParameterCollection();
        }

        public SqlParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return Prepare(m_Text).ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            object result = Prepare(m_Text).ExecuteScalar();
            // SQL Server's COUNT(*) is an int
            if (result is long && Regex.IsMatch(m_Text, @"^\s*SELECT\s+COUNT\s*\(", I)) result = (int)(long)result;
            return result;
        }

        public SqlDataReader ExecuteReader()
        {
            return new SqlDataReader(Prepare(m_Text).ExecuteReader());
        }

        /// <summary>FOR XML PATH('row'), ROOT('root'): the rows as one element each, a child element for every column that is not null.</summary>
        public XmlReader ExecuteXmlReader()
        {
            Match forXml = Regex.Match(m_Text, @"\s+FOR\s+XML\s+PATH\s*\(\s*'(\w+)'\s*\)\s*,\s*ROOT\s*\(\s*'(\w+)'\s*\)", I);
            StringBuilder xml = new StringBuilder();
            XmlWriter w = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true });
            w.WriteStartElement(forXml.Groups[2].Value);
            using (SqliteDataReader rdr = Prepare(m_Text.Remove(forXml.Index, forXml.Length)).ExecuteReader())
            {
                while (rdr.Read())
                {
                    w.WriteStartElement(forXml.Groups[1].Value);
                    for (int i = 0; i < rdr.FieldCount; i++)
                    {
                        if (!rdr.IsDBNull(i)) w.WriteElementString(rdr.GetName(i), ToXmlText(rdr.GetValue(i)));
                    }
                    w.WriteEndElement();
                }
            }
            w.WriteEndElement();
            w.Close();
            return XmlReader.Create(new StringReader(xml.ToString()));
        }

        private static string ToXmlText(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.FFF", CultureInfo.InvariantCulture);
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is byte[]) return Convert.ToBase64String((byte[])value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private SqliteCommand Prepare(string sql)
        {
            sql = Regex.Replace(sql, @"\bscope_identity\(\)", "last_insert_rowid()", I);
            sql = Regex.Replace(sql, @"(?<![\[\w@])limit(?![\]\w])", "[limit]", I);
            sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", I);
            sql = Regex.Replace(sql, @"\b\w+\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", I);
            sql = Regex.Replace(sql, @"\bSELECT\s+TOP\s+(\d+)\s+([^;]*)", "SELECT $2 LIMIT $1", I);

            SqliteCommand cmd = new SqliteCommand(sql, m_Connection.m_Connection);
            foreach (SqlParameter p in Parameters)
            {
                object value = p.Value is Enum ? Convert.ToInt32(p.Value) : p.Value;
                cmd.Parameters.AddWithValue(p.ParameterName, value ?? DBNull.Value);
            }
            return cmd;
        }
    }

    public class SqlDataReader
    {
        private readonly SqliteDataReader m_Reader;

        internal SqlDataReader(SqliteDataReader reader) { m_Reader = reader; }

        public bool Read() { return m_Reader.Read(); }

        public bool IsDBNull(int i) { return m_Reader.IsDBNull(i); }

        public int GetOrdinal(string name) { return m_Reader.GetOrdinal(name); }

        public object GetValue(int i) { return m_Reader.GetValue(i); }

        public string GetString(int i) { return m_Reader.GetString(i); }

        public DateTime GetDateTime(int i) { return m_Reader.GetDateTime(i); }

        public bool GetBoolean(int i) { return m_Reader.GetBoolean(i); }

        public void Close() { m_Reader.Close(); }
    }
}

namespace SqlServer.StandIn
{
    /// <summary>Runs a T-SQL script against a database, as "sqlcmd -d DB -i FILE" does.</summary>
    public static class SqlCmd
    {
        public static void Main(string[] args)
        {
            string database = args[System.Array.IndexOf(args, "-d") + 1];
            string script = File.ReadAllText(args[System.Array.IndexOf(args, "-i") + 1]);

            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection("Database=" + database);
            conn.Open();
            new System.Data.SqlClient.SqlCommand(script, conn).ExecuteNonQuery();
            conn.Close();
        }
    }
}
