/*
 * Reads and writes customer, sentiment-sample and status-tweet rows in a SQL Server database
 * through ADO.NET, using one shared instance of DBAccess. Init must be called first with the
 * database configuration, because every method builds a new SqlConnection from that
 * configuration's connection string. Each method opens its own connection, runs one parameterised
 * command, copies rows into DBCustomer, DBSentimentSample or DBStatusTweet objects, and closes the
 * connection, so calls share no transaction. Some methods call others: inserting a customer reads
 * it back through GetCustomer, and loading a status tweet loads its owning customer through
 * GetCustomer while its own reader is still open.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;
using log4net;

namespace ZENTENOR
{
    /// <summary>
    /// Gateway for the Customers, TwitterDataset and StatusTweet tables; the entity objects it
    /// builds are handed this instance so they can call back into it.
    /// </summary>
    public class DBAccess
    {
        /// <summary>
        /// Holds the connection settings. Every query reads its ConnectionString, so a call made
        /// before Init uses a default-constructed Configuration.Database.
        /// </summary>
        private Configuration.Database m_DBConfig = new Configuration.Database();

        #region Singleton Design Pattern

        /// <summary>
        /// Shared instance behind the Instance property, created the first time the property is
        /// read.
        /// </summary>
        private static DBAccess m_Instance = null;

        /// <summary>
        /// Being private, this constructor leaves the Instance property as the only way to get an
        /// object from outside the class.
        /// </summary>
        private DBAccess()
        {
        } // Prevent direct construction of this class.

        /// <summary>
        /// Reads of this property from several threads at once can build more than one DBAccess,
        /// because the null check and the assignment are not locked.
        /// </summary>
        public static DBAccess Instance
        {
            get
            {
                // lazy instantiation: only create when required (single threaded only! Make sure to initialise instance at application startup!)
                if (m_Instance == null)
                {
                    m_Instance = new DBAccess();
                }
                return m_Instance;
            }
        }

        #endregion

        /// <summary>
        /// One log4net logger shared by every DBAccess instance. Only LogError writes to it.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(DBAccess));

        /// <summary>
        /// Replaces the configuration wholesale; later calls build their connections from cfg.
        /// Configurations are not merged, and connections opened before this call are not affected.
        /// </summary>
        public void Init(Configuration.Database cfg)
        {
            m_DBConfig = cfg;
        }

        #region Customers

        /// <summary>
        /// Inserts a new customer row and returns a fresh DBCustomer reloaded from the database,
        /// not the object that was passed in. The ID on the argument is never read, because the
        /// database assigns the key.
        /// </summary>
        public DBCustomer Insert(DBCustomer customer)
        {
            Int64 id = 0;

            string query = "INSERT INTO Customers (company_name, email_address, keyword, stage, status, classifier, limit) values (@company_name, @email_address, @keyword, @stage, @status, @classifier, @limit);";
            // Appended to the same batch so the scalar result is the identity value generated by
            // this INSERT in this scope. Example: if the new row gets id 42, ExecuteScalar yields
            // 42 as a BIGINT.
            query += "SELECT CAST(scope_identity() AS BIGINT)";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            // Each parameter is declared with its SQL type first and given its value afterwards.
            // The order in which parameters are added does not matter, because they are bound by
            // name.
            cmd.Parameters.Add("@company_name", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@email_address", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@keyword", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@stage", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@classifier", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@limit", System.Data.SqlDbType.Int);

            cmd.Parameters["@company_name"].Value = customer.CompanyName;
            cmd.Parameters["@email_address"].Value = customer.Email;
            cmd.Parameters["@keyword"].Value = customer.Keyword;            
            cmd.Parameters["@status"].Value = customer.Status;
            cmd.Parameters["@stage"].Value = customer.Stage;
            cmd.Parameters["@classifier"].Value = customer.Classifier;
            cmd.Parameters["@limit"].Value = customer.Limit;

            // The CAST to BIGINT in the query is what lets the boxed result be unboxed directly to
            // Int64. The connection is closed only after this returns.
            id = (Int64)cmd.ExecuteScalar();
            conn.Close();
            conn = null;

            // Reloads the row on a separate connection through GetCustomer, so the returned object
            // carries exactly what the database stored, including the new id.
            customer = GetCustomer(id);
            return customer;
        }

        /// <summary>
        /// Overwrites every editable column of the row whose id equals customer.ID. If no row has
        /// that id, ExecuteNonQuery affects zero rows and nothing signals it.
        /// </summary>
        public DBCustomer Update(DBCustomer customer)
        {
            string query = "UPDATE Customers SET company_name = @company_name, email_address = @email_address, keyword = @keyword, status = @status, stage = @stage, classifier = @classifier, limit = @limit WHERE id = @id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            cmd.Parameters.Add("@company_name", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@email_address", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@keyword", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@stage", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@classifier", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
            cmd.Parameters.Add("@limit", System.Data.SqlDbType.Int);

            cmd.Parameters["@company_name"].Value = customer.CompanyName;
            cmd.Parameters["@email_address"].Value = customer.Email;
            cmd.Parameters["@keyword"].Value = customer.Keyword;
            cmd.Parameters["@id"].Value = customer.ID;
            cmd.Parameters["@status"].Value = customer.Status;
            cmd.Parameters["@stage"].Value = customer.Stage;
            cmd.Parameters["@classifier"].Value = customer.Classifier;
            cmd.Parameters["@limit"].Value = customer.Limit;

            cmd.ExecuteNonQuery();
            conn.Close();
            conn = null;

            // Returns the argument unchanged rather than reloading it, so its values are the ones
            // written, not re-read.
            return customer;
        }

        /// <summary>
        /// Stores raw bytes in the htmlreport column of the customer's row. data must not be null,
        /// because its Length is read before anything else.
        /// </summary>
        public void SaveReport(DBCustomer customer, byte[] data)
        {
            string query = "UPDATE Customers SET htmlreport = @data WHERE id = @id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            cmd.Parameters.Add("@data", System.Data.SqlDbType.VarBinary);
            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@id"].Value = customer.ID;
            // A zero-length array is written as SQL NULL instead of an empty binary value.
            // GetReport then returns an empty string for both cases.
            if (data.Length > 0)
            {
                cmd.Parameters["@data"].Value = data;
            }
            else
            {
                cmd.Parameters["@data"].Value = DBNull.Value;
            }

            cmd.ExecuteNonQuery();
            conn.Close();
            conn = null;
        }

        /// <summary>
        /// Reads the customer's htmlreport bytes and decodes them as UTF-8. If there is no matching
        /// row or the column is NULL, it returns string.Empty.
        /// </summary>
        public string GetReport(DBCustomer customer)
        {
            string s = string.Empty;

            string query = "SELECT id, htmlreport FROM Customers WHERE id = @id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@id"].Value = customer.ID;

            SqlDataReader rdr = cmd.ExecuteReader();
            // Only the first row is used, because the loop breaks after one pass. The id column is
            // read but does not affect the result.
            while (rdr.Read())
            {
                long id = !rdr.IsDBNull(rdr.GetOrdinal("id")) ? (long)rdr.GetValue(rdr.GetOrdinal("id")) : 0;
                byte[] data = !rdr.IsDBNull(rdr.GetOrdinal("htmlreport")) ? (byte[])rdr.GetValue(rdr.GetOrdinal("htmlreport")) : null;

                // UTF-8 is used for decoding, so SaveReport callers must encode the report text as
                // UTF-8 for it to round-trip.
                System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
                if (null != data) s = enc.GetString(data);

                break; // reader should actually provide just a single result
            }
            rdr.Close();
            conn.Close();
            conn = null;

            return s;
        }

        /// <summary>
        /// Removes the customer row by id. StatusTweet rows that reference the customer are not
        /// touched by this statement.
        /// </summary>
        public void Delete(DBCustomer customer)
        {
            string query = "DELETE FROM Customers WHERE id = @id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@id"].Value = customer.ID;

            cmd.ExecuteNonQuery();
            conn.Close();
            conn = null;
        }

        /// <summary>
        /// Loads every customer whose company_name equals the argument exactly, as a Hashtable
        /// keyed by the boxed Int64 ID. A name with no match returns an empty table, not null.
        /// </summary>
        public Hashtable GetCustomers(string company_name)
        {
            Hashtable customers = new Hashtable();

            string query = "SELECT id, company_name, email_address, keyword, status, stage, classifier, limit FROM Customers WHERE company_name = @company_name;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@company_name", System.Data.SqlDbType.VarChar);
            cmd.Parameters["@company_name"].Value = company_name;
            SqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                // Each NULL column gets a fixed fallback: id 0, empty strings, Status.New,
                // Stage.Streaming, Classifier.NaiveBayes, and a limit of 1000.
                Int64 id = !rdr.IsDBNull(rdr.GetOrdinal("id")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("id")) : 0;
                string company_name1 = !rdr.IsDBNull(rdr.GetOrdinal("company_name")) ? rdr.GetString(rdr.GetOrdinal("company_name")) : String.Empty;
                string email_address = !rdr.IsDBNull(rdr.GetOrdinal("email_address")) ? rdr.GetString(rdr.GetOrdinal("email_address")) : String.Empty;
                string keyword = !rdr.IsDBNull(rdr.GetOrdinal("keyword")) ? rdr.GetString(rdr.GetOrdinal("keyword")) : String.Empty;
                Status status = (Status)(!rdr.IsDBNull(rdr.GetOrdinal("status")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("status")) : (int)Status.New);
                Stage stage = (Stage)(!rdr.IsDBNull(rdr.GetOrdinal("stage")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("stage")) : (int)Stage.Streaming);
                Classifier classifier = (Classifier)(!rdr.IsDBNull(rdr.GetOrdinal("classifier")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("classifier")) : (int)Classifier.NaiveBayes);
                int limit = !rdr.IsDBNull(rdr.GetOrdinal("limit")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("limit")) : 1000;

                // Passing this hands the customer a reference back to this gateway.
                DBCustomer c = new DBCustomer(id, company_name1, email_address, keyword, status, stage, classifier, limit, this);

                // If two rows have the same id, the first one read is kept and later ones are
                // dropped. Rows whose id is NULL all share key 0, so only one of them survives.
                if (!customers.ContainsKey(c.ID)) customers.Add(c.ID, c);
            }

            rdr.Close();
            conn.Close();
            conn = null;

            return customers;
        }

        /// <summary>
        /// Returns customers whose status equals either argument, keyed by ID with the same NULL
        /// fallbacks as the other overloads. Passing the same status twice behaves like the
        /// single-status overload.
        /// </summary>
        public Hashtable GetCustomers(Status status1, Status status2)
        {
            Hashtable customers = new Hashtable();

            // The enum values are sent as their underlying int values, matching how Insert and
            // Update store status.
            string query = "SELECT id, company_name, email_address, keyword, status, stage, classifier, limit FROM Customers WHERE status = @status1 OR status = @status2;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@status1", System.Data.SqlDbType.Int);
            cmd.Parameters["@status1"].Value = (int)status1;
            cmd.Parameters.Add("@status2", System.Data.SqlDbType.Int);
            cmd.Parameters["@status2"].Value = (int)status2;
            SqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                Int64 id = !rdr.IsDBNull(rdr.GetOrdinal("id")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("id")) : 0;
                string company_name = !rdr.IsDBNull(rdr.GetOrdinal("company_name")) ? rdr.GetString(rdr.GetOrdinal("company_name")) : String.Empty;
                string email_address = !rdr.IsDBNull(rdr.GetOrdinal("email_address")) ? rdr.GetString(rdr.GetOrdinal("email_address")) : String.Empty;
                string keyword = !rdr.IsDBNull(rdr.GetOrdinal("keyword")) ? rdr.GetString(rdr.GetOrdinal("keyword")) : String.Empty;
                Status status = (Status)(!rdr.IsDBNull(rdr.GetOrdinal("status")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("status")) : (int)Status.New);
                Stage stage = (Stage)(!rdr.IsDBNull(rdr.GetOrdinal("stage")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("stage")) : (int)Stage.Streaming);
                Classifier classifier = (Classifier)(!rdr.IsDBNull(rdr.GetOrdinal("classifier")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("classifier")) : (int)Classifier.NaiveBayes);
                int limit = !rdr.IsDBNull(rdr.GetOrdinal("limit")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("limit")) : 1000;

                DBCustomer c = new DBCustomer(id, company_name, email_address, keyword, status, stage, classifier, limit, this);

                if (!customers.ContainsKey(c.ID)) customers.Add(c.ID, c);
            }

            rdr.Close();
            conn.Close();
            conn = null;

            return customers;
        }


        /// <summary>
        /// Single-status filter, otherwise the same as the two-status overload.
        /// </summary>
        public Hashtable GetCustomers(Status status)
        {
            Hashtable customers = new Hashtable();

            string query = "SELECT id, company_name, email_address, keyword, status, stage, classifier, limit FROM Customers WHERE status = @status;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@status", System.Data.SqlDbType.Int);
            cmd.Parameters["@status"].Value = (int)status;
            SqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                Int64 id = !rdr.IsDBNull(rdr.GetOrdinal("id")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("id")) : 0;
                string company_name = !rdr.IsDBNull(rdr.GetOrdinal("company_name")) ? rdr.GetString(rdr.GetOrdinal("company_name")) : String.Empty;
                string email_address = !rdr.IsDBNull(rdr.GetOrdinal("email_address")) ? rdr.GetString(rdr.GetOrdinal("email_address")) : String.Empty;
                string keyword = !rdr.IsDBNull(rdr.GetOrdinal("keyword")) ? rdr.GetString(rdr.GetOrdinal("keyword")) : String.Empty;
                // Named status_tmp because the parameter already uses the name status. A NULL
                // column maps to Status.New, but such a row can only match when the requested
                // status is compared against NULL, which the WHERE clause never does.
                Status status_tmp = (Status)(!rdr.IsDBNull(rdr.GetOrdinal("status")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("status")) : (int)Status.New);
                Stage stage = (Stage)(!rdr.IsDBNull(rdr.GetOrdinal("stage")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("stage")) : (int)Stage.Streaming);
                Classifier classifier = (Classifier)(!rdr.IsDBNull(rdr.GetOrdinal("classifier")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("classifier")) : (int)Classifier.NaiveBayes);
                int limit = !rdr.IsDBNull(rdr.GetOrdinal("limit")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("limit")) : 1000;

                DBCustomer c = new DBCustomer(id, company_name, email_address, keyword, status_tmp, stage, classifier, limit, this);

                if (!customers.ContainsKey(c.ID)) customers.Add(c.ID, c);
            }

            rdr.Close();
            conn.Close();
            conn = null;

            return customers;
        }
        
        /// <summary>
        /// Loads one customer by id. If no row matches, it returns the object made by the
        /// single-argument DBCustomer constructor instead of null.
        /// </summary>
        public DBCustomer GetCustomer(Int64 id)
        {
            // Stays as the result when the reader yields no row. Callers such as Insert and
            // GetStatusTweet receive this object in that case.
            DBCustomer c = new DBCustomer(this);

            string query = "SELECT id, company_name, email_address, keyword, status, stage, classifier, limit FROM Customers WHERE id = @id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@id"].Value = id;

            SqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                string company_name = !rdr.IsDBNull(rdr.GetOrdinal("company_name")) ? rdr.GetString(rdr.GetOrdinal("company_name")) : String.Empty;
                string email_address = !rdr.IsDBNull(rdr.GetOrdinal("email_address")) ? rdr.GetString(rdr.GetOrdinal("email_address")) : String.Empty;
                string keyword = !rdr.IsDBNull(rdr.GetOrdinal("keyword")) ? rdr.GetString(rdr.GetOrdinal("keyword")) : String.Empty;
                Status status = (Status)(!rdr.IsDBNull(rdr.GetOrdinal("status")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("status")) : (int)Status.New);
                Stage stage = (Stage)(!rdr.IsDBNull(rdr.GetOrdinal("stage")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("stage")) : (int)Stage.Streaming);
                Classifier classifier = (Classifier)(!rdr.IsDBNull(rdr.GetOrdinal("classifier")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("classifier")) : (int)Classifier.NaiveBayes);
                int limit = !rdr.IsDBNull(rdr.GetOrdinal("limit")) ? (Int32)rdr.GetValue(rdr.GetOrdinal("limit")) : 1000;

                // The id passed in is used for the new object; the selected id column is not read
                // back.
                c = new DBCustomer(id, company_name, email_address, keyword, status, stage, classifier, limit, this);

                break; // it should only return one row
            }
            rdr.Close();
            conn.Close();
            conn = null;

            return c;
        }


        /// <summary>
        /// Loads one row of TwitterDataset by itemid. If there is no match, it returns the object
        /// built by DBSentimentSample(this).
        /// </summary>
        public DBSentimentSample GetSentimentSample(Int64 id)
        {
            DBSentimentSample s = new DBSentimentSample(this);

            string query = "SELECT itemid, sentiment, sentimenttext FROM TwitterDataset WHERE itemid = @id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@id"].Value = id;

            SqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                string sentiment_text = !rdr.IsDBNull(rdr.GetOrdinal("sentimenttext")) ? rdr.GetString(rdr.GetOrdinal("sentimenttext")) : String.Empty;
                // Going through ToString and double.Parse accepts any numeric column type. Both
                // use the current culture, so the decimal separator matches on both sides. A NULL
                // sentiment becomes 0.
                double sentiment = !rdr.IsDBNull(rdr.GetOrdinal("sentiment")) ? double.Parse(rdr.GetValue(rdr.GetOrdinal("sentiment")).ToString()) : 0;

                s = new DBSentimentSample(id, sentiment, sentiment_text, this);

                break; // it should only return one row
            }
            rdr.Close();
            conn.Close();
            conn = null;

            return s;
        }

        /// <summary>
        /// Builds the SQL text from limit and type, then returns the rows as a Hashtable keyed by
        /// item ID. A limit of -1 means no TOP clause, and SentimentType.All means no WHERE clause.
        /// </summary>
        public Hashtable GetSentimentSamples(SentimentType type, int limit)
        {
            Hashtable samples = new Hashtable();

            string query_select = "itemid, sentiment, sentimenttext";
            // Formatted eagerly even when it goes unused. Example: limit 100 gives "SELECT TOP 100
            // ".
            string query_limit = string.Format("SELECT TOP {0} ", limit);
            string query_all = "SELECT ";

            string query = string.Empty;

            // Only -1 means unlimited. Trace: limit 100 with type All gives "SELECT TOP 100
            // itemid, sentiment, sentimenttext FROM TwitterDataset;".
            if (limit != -1) 
                query += query_limit;
            else 
                query += query_all;

            query += query_select + " FROM TwitterDataset";
                    
            // Any other type appends its underlying integer, so the database's sentiment values
            // must use the same numbering as the SentimentType enum.
            if (type == SentimentType.All) 
                query += ";";
            else 
                query += string.Format(" WHERE sentiment = {0};", (int)type);

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            SqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                Int64 id = !rdr.IsDBNull(rdr.GetOrdinal("itemid")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("itemid")) : 0;
                string sentiment_text = !rdr.IsDBNull(rdr.GetOrdinal("sentimenttext")) ? rdr.GetString(rdr.GetOrdinal("sentimenttext")) : String.Empty;
                double sentiment = !rdr.IsDBNull(rdr.GetOrdinal("sentiment")) ? double.Parse(rdr.GetValue(rdr.GetOrdinal("sentiment")).ToString()) : 0;

                DBSentimentSample s = new DBSentimentSample(id, sentiment, sentiment_text, this);

                // Duplicate itemids keep the first row read. Without an ORDER BY, which rows TOP
                // returns is up to the server.
                if (!samples.ContainsKey(s.ID)) samples.Add(s.ID, s);
            }

            rdr.Close();
            conn.Close();
            conn = null;

            return samples;
        }

        /// <summary>
        /// Same query as GetSentimentSamples, but it returns only the text of each row as a string
        /// array.
        /// </summary>
        public string[] GetSentimentSamplesArray(SentimentType type, int limit)
        {
            // With a non-negative limit, the array has exactly limit slots. If fewer rows come
            // back, the remaining slots stay null; for example, limit 5 with 3 rows leaves indices
            // 3 and 4 null.
            string[] samples = new string[limit < 0 ? 0 : limit];
            ArrayList all_samples = new ArrayList();

            string query_select = "itemid, sentiment, sentimenttext";
            string query_limit = string.Format("SELECT TOP {0} ", limit);
            string query_all = "SELECT ";

            string query = string.Empty;

            if (limit != -1)
                query += query_limit;
            else
                query += query_all;

            query += query_select + " FROM TwitterDataset";

            if (type == SentimentType.All)
                query += ";";
            else
                query += string.Format(" WHERE sentiment = {0};", (int)type);

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            SqlDataReader rdr = cmd.ExecuteReader();

            int number = 0;
            while (rdr.Read())
            {
                Int64 id = !rdr.IsDBNull(rdr.GetOrdinal("itemid")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("itemid")) : 0;
                string sentiment_text = !rdr.IsDBNull(rdr.GetOrdinal("sentimenttext")) ? rdr.GetString(rdr.GetOrdinal("sentimenttext")) : String.Empty;
                double sentiment = !rdr.IsDBNull(rdr.GetOrdinal("sentiment")) ? double.Parse(rdr.GetValue(rdr.GetOrdinal("sentiment")).ToString()) : 0;

                // For limit -1, texts are collected in an ArrayList because the row count is
                // unknown. Otherwise they go straight into the preallocated array, and the number
                // < limit guard keeps the index in range.
                if (limit == -1) all_samples.Add(sentiment_text);
                else if (number < limit) samples[number] = sentiment_text;
                
                number++;
            }

            rdr.Close();
            conn.Close();
            conn = null;

            // Only on the unlimited path is the array replaced by one sized to the actual row
            // count.
            if (limit == -1) samples = (string[])all_samples.ToArray(typeof(string));

            return samples;
        }



        #endregion

        #region StatusTweets

        /// <summary>
        /// Writes msg to the log4net error level between two banner lines, so the message stands
        /// out in the log.
        /// </summary>
        private void LogError(string msg)
        {
            logger.Error("=== ERROR ==============================");
            logger.Error(msg);
            logger.Error("========================================");
        }

        /// <summary>
        /// Inserts a tweet row using the ID the caller already holds, since the query supplies id
        /// itself, and returns the same object. status.Customer must be set, because its ID is
        /// written as customer_id.
        /// </summary>
        public DBStatusTweet Insert(DBStatusTweet status)
        {
            string query = "INSERT INTO StatusTweet (id,id_str,created_at, text,text_processed,json,source,truncated,in_reply_to_status_id,in_reply_to_status_id_str,in_reply_to_user_id,in_reply_to_user_id_str,in_reply_to_screen_name,user_id,user_id_str,user_name,user_screen_name,user_location,user_followerscount,user_friendscount,user_language,retweet_count,filter_level,lang,customer_id, classification) VALUES (@id,@id_str,@created_at, @text,@text_processed,@json,@source,@truncated,@in_reply_to_status_id,@in_reply_to_status_id_str,@in_reply_to_user_id,@in_reply_to_user_id_str,@in_reply_to_screen_name,@user_id,@user_id_str,@user_name,@user_screen_name,@user_location,@user_followerscount,@user_friendscount,@user_language,@retweet_count,@filter_level,@lang,@customer_id,@classification);";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@id_str", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@created_at", System.Data.SqlDbType.DateTime);
            cmd.Parameters.Add("@text", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@text_processed", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@json", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@source", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@truncated", System.Data.SqlDbType.Bit);
            cmd.Parameters.Add("@in_reply_to_status_id", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@in_reply_to_status_id_str", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@in_reply_to_user_id", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@in_reply_to_user_id_str", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@in_reply_to_screen_name", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@user_id", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@user_id_str", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@user_name", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@user_screen_name", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@user_location", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@user_followerscount", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@user_friendscount", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@user_language", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@retweet_count", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@filter_level", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@lang", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@customer_id", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@classification", System.Data.SqlDbType.Decimal);

            // Values are copied one-for-one from the object's properties. Parameter order is
            // irrelevant because the parameters are bound by name.
            cmd.Parameters["@id"].Value = status.ID;
            cmd.Parameters["@id_str"].Value = status.ID_Str;
            cmd.Parameters["@created_at"].Value = status.CreatedAt;
            cmd.Parameters["@text"].Value = status.Text;
            cmd.Parameters["@text_processed"].Value = status.TextProcessed;
            cmd.Parameters["@json"].Value = status.JSON;
            cmd.Parameters["@source"].Value = status.Source;
            cmd.Parameters["@truncated"].Value = status.Truncated;
            cmd.Parameters["@in_reply_to_status_id"].Value = status.InReplyToStatusID;
            cmd.Parameters["@in_reply_to_status_id_str"].Value = status.InReplyToStatusID_Str;
            cmd.Parameters["@in_reply_to_user_id"].Value = status.InReplyToUserID;
            cmd.Parameters["@in_reply_to_user_id_str"].Value = status.InReplyToUserID_Str;
            cmd.Parameters["@in_reply_to_screen_name"].Value = status.InReplyScreenName;
            cmd.Parameters["@user_id"].Value = status.UserID;
            cmd.Parameters["@user_id_str"].Value = status.UserID_Str;
            cmd.Parameters["@user_name"].Value = status.UserName;
            cmd.Parameters["@user_screen_name"].Value = status.UserScreenName;
            cmd.Parameters["@user_location"].Value = status.UserLocation;
            cmd.Parameters["@user_followerscount"].Value = status.UserFollowersCount;
            cmd.Parameters["@user_friendscount"].Value = status.UserFriendsCount;
            cmd.Parameters["@user_language"].Value = status.UserLanguage;
            cmd.Parameters["@retweet_count"].Value = status.RetweetCount;
            cmd.Parameters["@filter_level"].Value = status.FilterLevel;
            cmd.Parameters["@lang"].Value = status.Language;
            // This is the only value taken from another object. A null Customer throws here,
            // before any SQL is sent.
            cmd.Parameters["@customer_id"].Value = status.Customer.ID;
            cmd.Parameters["@classification"].Value = status.Classification;


            // The INSERT returns no result set, so ExecuteScalar yields nothing useful and its
            // result is ignored.
            cmd.ExecuteScalar();
            conn.Close();
            conn = null;
            return status;
        }


        /// <summary>
        /// Changes only text_processed and classification for the given id. All other columns, and
        /// the customer link, keep their stored values.
        /// </summary>
        public DBStatusTweet Update(DBStatusTweet status)
        {
            string query = "UPDATE StatusTweet SET text_processed = @text_processed, classification = @classification WHERE id = @id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);
            cmd.Parameters.Add("@text_processed", System.Data.SqlDbType.VarChar);
            cmd.Parameters.Add("@classification", System.Data.SqlDbType.Decimal);

            cmd.Parameters["@id"].Value = status.ID;
            cmd.Parameters["@text_processed"].Value = status.TextProcessed;
            cmd.Parameters["@classification"].Value = status.Classification;

            cmd.ExecuteNonQuery();
            conn.Close();
            conn = null;

            return status;
        }


        /// <summary>
        /// Removes one tweet row by id. Zero affected rows is not reported.
        /// </summary>
        public void Delete(DBStatusTweet status)
        {
            string query = "DELETE FROM StatusTweet WHERE id = @id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);

            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@id"].Value = status.ID;

            cmd.ExecuteNonQuery();
            conn.Close();
            conn = null;
        }

        /// <summary>
        /// Loads one tweet by id, together with its owning customer. If no row matches, it returns
        /// the object built by DBStatusTweet(this).
        /// </summary>
        public DBStatusTweet GetStatusTweet(Int64 id)
        {
            // Returned unchanged when the query yields no row.
            DBStatusTweet s = new DBStatusTweet(this);

            string query = "SELECT id,id_str,created_at, text,text_processed,json,source,truncated,in_reply_to_status_id,in_reply_to_status_id_str,in_reply_to_user_id,in_reply_to_user_id_str,in_reply_to_screen_name,user_id,user_id_str,user_name,user_screen_name,user_location,user_followerscount,user_friendscount,user_language,retweet_count,filter_level,lang,customer_id, classification FROM StatusTweet WHERE id = @id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@id"].Value = id;

            SqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                Int64 sid = !rdr.IsDBNull(rdr.GetOrdinal("id")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("id")) : 0;
                string sid_str = !rdr.IsDBNull(rdr.GetOrdinal("id_str")) ? rdr.GetString(rdr.GetOrdinal("id_str")) : String.Empty;
                DateTime created_at = !rdr.IsDBNull(rdr.GetOrdinal("created_at")) ? rdr.GetDateTime(rdr.GetOrdinal("created_at")) : DateTime.MinValue;
                string text = !rdr.IsDBNull(rdr.GetOrdinal("text")) ? rdr.GetString(rdr.GetOrdinal("text")) : String.Empty;
                string text_processed = !rdr.IsDBNull(rdr.GetOrdinal("text_processed")) ? rdr.GetString(rdr.GetOrdinal("text_processed")) : String.Empty;
                string json = !rdr.IsDBNull(rdr.GetOrdinal("json")) ? rdr.GetString(rdr.GetOrdinal("json")) : String.Empty;
                string source = !rdr.IsDBNull(rdr.GetOrdinal("source")) ? rdr.GetString(rdr.GetOrdinal("source")) : String.Empty;
                bool truncated = !rdr.IsDBNull(rdr.GetOrdinal("truncated")) ? rdr.GetBoolean(rdr.GetOrdinal("truncated")) : false;
                Int64 in_reply_to_status_id = !rdr.IsDBNull(rdr.GetOrdinal("in_reply_to_status_id")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("in_reply_to_status_id")) : 0;
                string in_reply_to_status_id_str = !rdr.IsDBNull(rdr.GetOrdinal("in_reply_to_status_id_str")) ? rdr.GetString(rdr.GetOrdinal("in_reply_to_status_id_str")) : String.Empty;
                Int64 in_reply_to_user_id = !rdr.IsDBNull(rdr.GetOrdinal("in_reply_to_user_id")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("in_reply_to_user_id")) : 0;
                string in_reply_to_user_id_str = !rdr.IsDBNull(rdr.GetOrdinal("in_reply_to_user_id_str")) ? rdr.GetString(rdr.GetOrdinal("in_reply_to_user_id_str")) : String.Empty;
                string in_reply_to_screen_name = !rdr.IsDBNull(rdr.GetOrdinal("in_reply_to_screen_name")) ? rdr.GetString(rdr.GetOrdinal("in_reply_to_screen_name")) : String.Empty;
                Int64 user_id = !rdr.IsDBNull(rdr.GetOrdinal("user_id")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("user_id")) : 0;
                string user_id_str = !rdr.IsDBNull(rdr.GetOrdinal("user_id_str")) ? rdr.GetString(rdr.GetOrdinal("user_id_str")) : String.Empty;
                string user_name = !rdr.IsDBNull(rdr.GetOrdinal("user_name")) ? rdr.GetString(rdr.GetOrdinal("user_name")) : String.Empty;
                string user_screen_name = !rdr.IsDBNull(rdr.GetOrdinal("user_screen_name")) ? rdr.GetString(rdr.GetOrdinal("user_screen_name")) : String.Empty;
                string user_location = !rdr.IsDBNull(rdr.GetOrdinal("user_location")) ? rdr.GetString(rdr.GetOrdinal("user_location")) : String.Empty;
                Int64 user_friendscount = !rdr.IsDBNull(rdr.GetOrdinal("user_friendscount")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("user_friendscount")) : 0;
                Int64 user_followerscount = !rdr.IsDBNull(rdr.GetOrdinal("user_followerscount")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("user_followerscount")) : 0;
                string user_language = !rdr.IsDBNull(rdr.GetOrdinal("user_language")) ? rdr.GetString(rdr.GetOrdinal("user_language")) : String.Empty;
                Int64 retweet_count = !rdr.IsDBNull(rdr.GetOrdinal("retweet_count")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("retweet_count")) : 0;
                string filter_level = !rdr.IsDBNull(rdr.GetOrdinal("filter_level")) ? rdr.GetString(rdr.GetOrdinal("filter_level")) : String.Empty;
                string lang = !rdr.IsDBNull(rdr.GetOrdinal("lang")) ? rdr.GetString(rdr.GetOrdinal("lang")) : String.Empty;
                Int64 customer_id = !rdr.IsDBNull(rdr.GetOrdinal("customer_id")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("customer_id")) : 0;
                // The classification column is stored as Decimal. It is read back through ToString
                // and double.Parse, both of which use the current culture, and a NULL becomes 0.
                double classification = !rdr.IsDBNull(rdr.GetOrdinal("classification")) ? double.Parse(rdr.GetValue(rdr.GetOrdinal("classification")).ToString()) : 0;

                // Runs while this method's reader is still open. That works because GetCustomer
                // opens its own separate connection. A customer_id with no matching customer row
                // yields the placeholder DBCustomer.
                DBCustomer c = GetCustomer(customer_id);

                s = new DBStatusTweet(sid, sid_str, created_at, text, text_processed, json, source, truncated, in_reply_to_status_id, in_reply_to_status_id_str, in_reply_to_user_id, in_reply_to_user_id_str, in_reply_to_screen_name, user_id, user_id_str, user_name, user_screen_name, user_location, user_followerscount, user_friendscount, user_language, retweet_count, filter_level, lang, classification, c, this, true);
                


                break; // it should only return one row
            }
            rdr.Close();
            conn.Close();
            conn = null;

            return s;
        }


        /// <summary>
        /// Returns the ids of all tweets that belong to the customer, in the order the server
        /// returns them. A customer with no tweets gives an empty array.
        /// </summary>
        public Int64[] GetStatusTweetIds(DBCustomer c)
        {
            ArrayList ids = new ArrayList();

            string query = "SELECT id FROM StatusTweet WHERE customer_id = @customer_id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@customer_id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@customer_id"].Value = c.ID;

            SqlDataReader rdr = cmd.ExecuteReader();
            while (rdr.Read())
            {
                long sid = !rdr.IsDBNull(rdr.GetOrdinal("id")) ? (Int64)rdr.GetValue(rdr.GetOrdinal("id")) : 0;

                ids.Add(sid);
            }
            rdr.Close();
            conn.Close();
            conn = null;

            // ToArray with typeof(Int64) unboxes each element into a typed array. This works
            // because every element added above is a long.
            Int64[] a = (Int64[])ids.ToArray(typeof(Int64));

            return a;
        }

        /// <summary>
        /// Counts the customer's tweets on the server instead of loading them.
        /// </summary>
        public Int64 GetNumberOfStatusTweets(DBCustomer c)
        {
            string query = "SELECT COUNT(*) FROM StatusTweet WHERE customer_id = @customer_id;";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@customer_id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@customer_id"].Value = c.ID;

            // COUNT(*) comes back as a SQL int, so it is unboxed as int and then widened to Int64
            // on return.
            int n = (int)cmd.ExecuteScalar();

            conn.Close();
            conn = null;

            return n;
        }


        /// <summary>
        /// Produces an XML report of the customer joined with its tweets, writes it to the file at
        /// xml_output, and returns the same text.
        /// </summary>
        public string GetXmlData(DBCustomer c, string xml_output)
        {
            string xml = string.Empty;
            // The LEFT OUTER JOIN keeps the customer columns even when there are no tweets. FOR
            // XML PATH emits one Tweet element per joined row under a single Tweets root.
            string query = "SELECT c.company_name,c.email_address,c.keyword,c.status,c.stage,t.[id],t.[id_str],t.[created_at],t.[text],t.[source],t.[truncated],t.[in_reply_to_status_id],t.[in_reply_to_status_id_str],t.[in_reply_to_user_id],t.[in_reply_to_user_id_str],t.[in_reply_to_screen_name],t.[user_id],t.[user_id_str],t.[user_name],t.[user_screen_name],t.[user_location],t.[user_followerscount],t.[user_friendscount],t.[user_language],t.[retweet_count],t.[filter_level],t.[lang],t.[customer_id],t.[classification], t.[text_processed] FROM Customers c LEFT OUTER JOIN StatusTweet t ON c.id = t.customer_id WHERE c.id = @id FOR XML PATH('Tweet'), ROOT ('Tweets');";

            SqlConnection conn = new SqlConnection(m_DBConfig.ConnectionString);
            conn.Open();
            SqlCommand cmd = new SqlCommand(query, conn);
            cmd.Parameters.Add("@id", System.Data.SqlDbType.BigInt);

            cmd.Parameters["@id"].Value = c.ID;

            // ExecuteXmlReader streams the FOR XML result as a single XML document instead of as
            // rows.
            XmlReader rdr = cmd.ExecuteXmlReader();

            xml += "<report>";
            // ReadOuterXml copies the whole current element, including its children, and moves
            // past it, so the Tweets root is captured in one pass. The result is then wrapped in a
            // report element.
            while (rdr.Read())
            {
                xml += rdr.ReadOuterXml();
            }
            xml += "</report>";

            // The StreamWriter replaces any existing file at that path and writes the wrapped XML
            // followed by a line break.
            StreamWriter sw = new StreamWriter(xml_output);
            sw.WriteLine(xml);
            sw.Close();


            rdr.Close();
            conn.Close();
            conn = null;

            return xml;
        }
        #endregion
    }
}
