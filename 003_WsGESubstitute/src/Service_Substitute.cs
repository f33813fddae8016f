using System;
using System.Linq;
using System.Text;
using System.Data.Odbc;
using System.Data;
using System.Configuration;
using System.Net.Mail;
using System.Security.Cryptography;


namespace WsGESubstitute
{
    public class Service_Substitute
    {

        String secret = "SHARED_SECRET_PLACEHOLDER";

        OdbcConnection myConnection;
        OdbcCommand myCommand;
        OdbcDataAdapter myDataAdapter;
        DataSet myDataSet;

        #region Helper methods

        /// <summary>
        /// The expected hash is the MD5 of input followed by the secret, as lowercase hex; the
        /// comparison ignores case, so uppercase hex is accepted too.
        /// </summary>
        private bool HashOK(String input, String hash)
        {
            MD5 md5Hash = MD5.Create();
            // Convert the input string to a byte array and compute the hash. 
            byte[] data = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(input + secret));

            // Create a new Stringbuilder to collect the bytes 
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data  
            // and format each one as a hexadecimal string. 
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string. 
            String htest = sBuilder.ToString();
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            // Compare the hashes.
            if (0 == comparer.Compare(htest, hash))
                return true;
            else
                return false;
        }

        private void WriteToLog(String text, string path)
        {
            // The log folder must lie inside the application's folder.
            string folder = System.IO.Path.GetFullPath(path).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            // The added separator lets the base folder itself pass, since BaseDirectory ends in
            // one. A path outside it logs nothing and raises nothing.
            if (!folder.StartsWith(AppDomain.CurrentDomain.BaseDirectory, StringComparison.OrdinalIgnoreCase))
                return;

            System.IO.StreamWriter sw;
            // One file per day, opened for appending.
            sw = new System.IO.StreamWriter(path + "\\log_" + System.DateTime.Now.ToString("yyyyMMdd") + ".txt", true);
            sw.WriteLine(System.DateTime.Now.ToString("HH:mm:ss") + " - " + text);
            sw.Close();
        }

        /// <summary>
        /// Every call builds new objects, so no table from an earlier call is refilled. The shared
        /// fields mean one instance must not run two calls at once.
        /// </summary>
        private void OpenConnection()
        {
            string conStr = ConfigurationManager.ConnectionStrings["GeoEnvironDB"].ConnectionString;

            myConnection = new OdbcConnection(conStr);
            myCommand = new OdbcCommand();
            myCommand.Connection = myConnection;
            myDataAdapter = new OdbcDataAdapter(myCommand);
            myDataSet = new DataSet();
            // Sorting and string comparison inside the DataSet follow Danish rules.
            myDataSet.Locale = new System.Globalization.CultureInfo("da-DK");
            myConnection.Open();
        }

        private void CloseConnection()
        {
            // Only an open connection is closed; one that failed to open is left as it is.
            if (myConnection.State == ConnectionState.Open)
                myConnection.Close();
        }

        #endregion

        #region Web service methods

        /// <summary>
        /// Method for getting the version of the web service substitute
        /// </summary>
        public string GetWsVersion()
        {
            return "2.0.0";
        }

        /// <summary>
        /// Method for checking contact with substitute, returns a string describing the connection status
        /// </summary>
        public string ConnectedToDB()
        {
            string addVersion = ". WS Substitude Version " + GetWsVersion();
            string sql = "SELECT increment.last_used, " +
                            "(SELECT adm_unit_2.unit_name " +
                            "FROM adm_unit_2 " +
                            "WHERE adm_unit_2.unit_code = CONVERT(VARCHAR, increment.last_used)) " +
                         "FROM increment " +
                         "WHERE increment.table_name = 'SOURCE'";

            try
            {
                OpenConnection();
                myCommand.CommandText = sql;
                // The subquery takes the unit whose code equals the SOURCE counter as text. When
                // no unit matches, items[1] is DBNull, whose ToString is empty.
                myDataAdapter.Fill(myDataSet, "SelectSQL");

                if (myDataSet.Tables.Count == 0 || myDataSet.Tables[0].Rows.Count == 0)
                {
                    return "Connected to a db, but NOT GE-db!" + addVersion;
                }
                else
                {
                    object[] items = myDataSet.Tables[0].Rows[0].ItemArray;
                    // The counter value "100" is reported as the demo database.
                    if (items[0].ToString().Equals("100"))
                    {
                        return "Connected to: " + items[0].ToString() + " Demo GE-db" + addVersion;
                    }
                    else
                    {
                        return "Connected to: " + items[0].ToString() + " " + items[1].ToString() + addVersion;
                    }

                }
            }
            catch (Exception e)
            {
                // Errors come back as the status text instead of being thrown.
                return e.Message;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Method for running a SQL-string on the DataBase and returning the result in a DataSet.
        /// </summary>
        public DataSet Get(String sql, String hash)
        {

            // Check the data for tampering
            if (!HashOK(sql, hash))
            {

                return new DataSet("ERROR");
            }

            try
            {
                OpenConnection();
                myCommand.CommandText = sql;
                myDataAdapter.Fill(myDataSet, "SelectSQL");
                // The DataSet holds its rows after the connection closes; the result table is
                // "SelectSQL". On failure the DataSet is named "ERROR" and has no tables.
                return myDataSet;
            }
            catch
            {

                return new DataSet("ERROR");
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Method for running an array of SQL-strings on the DataBase and returning the result in one DataSet with multiple tables.
        /// </summary>
        public DataSet GetMultiple(String[] sql, String hash)
        {
            // Joined with no separator, so the client must hash the same plain concatenation;
            // ["ab","c"] and ["a","bc"] give the same hash.
            String total = "";
            for (int i = 0; i < sql.Length; i++)
                total += sql[i];

            // Check the data for tampering
            if (!HashOK(total, hash))
            {

                return new DataSet("ERROR");
            }

            try
            {
                OpenConnection();

                for (int i = 0; i < sql.Length; i++)
                {
                    myCommand.CommandText = sql[i];
                    // Tables are named by position, "SelectSQL_0", "SelectSQL_1", and so on.
                    myDataAdapter.Fill(myDataSet, "SelectSQL_" + i);
                }

                return myDataSet;
            }
            catch
            {

                return new DataSet("ERROR");
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Method for getting the next Unique ID from the DataBase.
        /// </summary>
        public String GetSeq_no(String tableName, String hash)
        {

            // Check the data for tampering
            if (!HashOK(tableName, hash))
            {

                return "ERROR";
            }

            // Stays null when OpenConnection or BeginTransaction throws; Rollback then throws on
            // null, and the empty catch below swallows it.
            OdbcTransaction myTrans = null;

            try
            {
                OpenConnection();

                myTrans = myConnection.BeginTransaction();

                myCommand.Transaction = myTrans;

                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = "SELECT increment.last_used FROM increment WHERE increment.table_name = 'SOURCE'";

                // Read before any update, so if tableName is "SOURCE" the prefix is the value
                // before it is counted up.
                int sourceId = Int32.Parse(myCommand.ExecuteScalar().ToString());

                // The row is counted up first, so it stays locked until the commit and no other
                // caller reads the same number.
                myCommand.CommandText = "UPDATE increment " +
                                        "SET last_used = last_used + 1 " +
                                        "WHERE table_name = ?";
                myCommand.Parameters.Clear();
                myCommand.Parameters.AddWithValue("@table_name", tableName);

                myCommand.ExecuteNonQuery();

                // The parameter bound for the UPDATE is still attached and is reused here. Inside
                // the transaction this reads the value just counted up. If no row has this table
                // name, ExecuteScalar gives null, ToString throws, and the call returns ERROR.
                myCommand.CommandText = "SELECT last_used " +
                                        "FROM increment " +
                                        "WHERE table_name = ?";

                // With SOURCE at 12 and this counter at 345 the result is 12000345. The counter
                // must stay below 1000000 to keep its own six digits, and the product is unchecked
                // int arithmetic, so sourceId must stay near or below 2147.
                int newUniqueNumber = Int32.Parse(myCommand.ExecuteScalar().ToString());

                myTrans.Commit();

                // UniqueID paste from sourceID and tableID
                return ((sourceId * 1000000) + newUniqueNumber).ToString();
            }
            catch
            {

                try
                {
                    myTrans.Rollback();
                }
                catch
                {
                }

                return "ERROR";
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Method for getting the next Unique IDs from the DataBase for multiple tables.
        /// </summary>
        public String[] GetMultipleSeq_no(String[] tableName, String hash)
        {
            String total = "";
            for (int i = 0; i < tableName.Length; i++)
                total += tableName[i];

            // Check the data for tampering
            if (!HashOK(total, hash))
            {

                // The error result is also a one-element array, so callers must compare the value,
                // not the length.
                return new String[] { "ERROR" };
            }

            string[] res = new string[tableName.Length];

            OdbcTransaction myTrans = null;

            try
            {
                OpenConnection();

                myTrans = myConnection.BeginTransaction();

                myCommand.Transaction = myTrans;

                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = "SELECT increment.last_used FROM increment WHERE increment.table_name = 'SOURCE'";

                int sourceId = Int32.Parse(myCommand.ExecuteScalar().ToString());

                // All counters move in one transaction, so one failure rolls all of them back and
                // consumes no number. A repeated table name gets consecutive numbers. An empty
                // array returns an empty array.
                for (int i = 0; i < tableName.Length; i++)
                {
                    // Counted up first, as in GetSeq_no.
                    myCommand.CommandText = "UPDATE increment " +
                                            "SET last_used = last_used + 1 " +
                                            "WHERE table_name = ?";
                    // Needed in the loop so each pass binds exactly one parameter.
                    myCommand.Parameters.Clear();
                    myCommand.Parameters.AddWithValue("@table_name", tableName[i]);

                    myCommand.ExecuteNonQuery();

                    myCommand.CommandText = "SELECT last_used " +
                                            "FROM increment " +
                                            "WHERE table_name = ?";

                    int newUniqueNumber = Int32.Parse(myCommand.ExecuteScalar().ToString());

                    // UniqueID paste from sourceID and tableID
                    res[i] = (sourceId * 1000000 + newUniqueNumber).ToString();
                }

                myTrans.Commit();

                return (res);
            }
            catch
            {

                try
                {
                    myTrans.Rollback();
                }
                catch
                {
                }

                return new String[] { "ERROR" };
            }
            finally
            {
                CloseConnection();
            }
        }



        /// <summary>
        /// Method for running ANY SQL-string on the DataBase
        /// </summary>
        public int Set(String sql, String hash)
        {

            // Check the data for tampering
            if (!HashOK(sql, hash))
            {

                return -1;
            }

            try
            {
                OpenConnection();

                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = sql;

                myCommand.ExecuteNonQuery();

                // Zero means success whatever the number of affected rows.
                return 0;
            }
            catch
            {

                return -1;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Method for running ANY SQL-string on the DataBase for multible SQL-strings (with rollback ability)
        /// </summary>
        public int SetMultiple(String[] sql, String hash)
        {
            String total = "";
            for (int i = 0; i < sql.Length; i++)
            {

                // Any empty statement rejects the whole batch with -98 before the hash is checked;
                // a hash mismatch gives -99.
                if (sql[i].Length == 0)
                    return (-98);
                total += sql[i];
            }

            // Check the data for tampering
            if (!HashOK(total, hash))
            {

                return (-99);
            }

            int err = 0;

            OdbcTransaction myTrans = null;

            try
            {
                OpenConnection();

                myTrans = myConnection.BeginTransaction();

                myCommand.Transaction = myTrans;

                myCommand.CommandType = CommandType.Text;

                for (int i = 0; i < sql.Length; i++)
                {
                    // Counted down before executing, so the return value names the failing
                    // statement: in a batch of three, a failure in the second returns -2.
                    err--;
                    myCommand.CommandText = sql[i];

                    myCommand.ExecuteNonQuery();
                }

                myTrans.Commit();

                return 0;
            }
            catch
            {

                try
                {
                    myTrans.Rollback();
                }
                catch
                {
                }

                // A failure before the first statement (connection or transaction) is -1 too.
                return (err != 0 ? err : -1);
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Method for running ANY SQL-string on the DataBase and saving a file in a BinaryObject
        /// </summary>
        public Boolean SaveFileToDB(String sql, Byte[] filebinaryarray, String hash)
        {

            // Encode the file to a string
            String file_string = Encoding.ASCII.GetString(filebinaryarray);

            // Check the data for tampering
            if (!HashOK(sql + file_string, hash))
            {

                return false;
            }

            try
            {
                OpenConnection();

                myCommand.CommandType = CommandType.Text;
                myCommand.CommandText = sql;

                // Encoding.ASCII turns every byte above 127 into '?', so the hash covers that
                // decoded text while the raw bytes go to the single "?" placeholder. The command
                // is new from OpenConnection, so this is its only parameter.
                myCommand.Parameters.Add(new OdbcParameter("?", filebinaryarray));
                myCommand.ExecuteNonQuery();

                return true;
            }
            catch
            {

                return false;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Method for sending a mail via the SMTP
        /// </summary>
        public Boolean SendMail(String from, String to, String subject, Byte[] body, String hash, String logFolderPath)
        {

            // Encode the body to a string
            String body_string = Encoding.ASCII.GetString(body);

            // Check the data for tampering
            if (!HashOK(from + to + subject + body_string, hash))
            {
                WriteToLog("ERROR incorrect Hash where to = " + to, logFolderPath);
                WriteToLog(body_string, logFolderPath);
                return false;
            }

            try
            {
                // The SMTP host is kept as a connection string entry.
                string host = ConfigurationManager.ConnectionStrings["SmtpHost"].ConnectionString;

                using MailMessage mail = new MailMessage(from, to, subject, body_string);

                // The body is the ASCII decoding used for the hash, so bytes above 127 arrive as
                // '?' and the text is sent as HTML.
                mail.IsBodyHtml = true;
                mail.Priority = MailPriority.Normal;

                using SmtpClient client = new SmtpClient(host);

                client.Send(mail);
            }
            catch (Exception e)
            {
                WriteToLog("ERROR " + e.Message, logFolderPath);
                return false;
            }

            return true;
        }

        #endregion
    }
}
