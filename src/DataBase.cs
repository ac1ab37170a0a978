/*
 * Runs SQL against an OLE DB source and provisions SQL Server and MySQL databases for hosting
 * accounts, plus small string, hashing and DES helpers. The general query methods (ReadData,
 * Update, Delete, Add, InsertBatch) share one set of instance fields. They store the SQL in
 * sqlComStr, call ExeCommand to open a fresh connection and build the command, run it, and always
 * finish with CloseConnection. The SQL string builders produce fragments that callers splice into
 * statements passed to those methods. The provisioning methods ignore the shared fields: each
 * opens its own connection from credentials passed in, or from the "MSSQLAdminConnection" app
 * setting, and closes it in a finally block.
 */
using System;
using System.Text;
using System.Data;
using System.Configuration;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;
using System.Web.Security;
using System.Security.Cryptography;
using System.Management;
using System.Web;
using System.Web.UI;
using MySql.Data.MySqlClient;
namespace SafeHost
{
    /// <summary>
    /// Every query method overwrites the same connection, command, adapter and dataset fields, so
    /// calls on one instance must not overlap.
    /// </summary>
    public class DataBase : System.EnterpriseServices.ServicedComponent
    {
        /// <summary>
        /// Connection string for every OpenConnection call; it is set only through the write-only
        /// ConnectionString property.
        /// </summary>
        private string con_string;
        /// <summary>
        /// SQL text for the next ExeCommand call. InsertBatch does not set it, so it reuses
        /// whatever the previous ReadData, Update, Delete or Add call left here.
        /// </summary>
        private string sqlComStr;
        /// <summary>
        /// Replaced with a new connection on every OpenConnection call; CloseConnection acts on
        /// whichever connection is current.
        /// </summary>
        private OleDbConnection myConn;
        private OleDbCommand mycomm;
        private OleDbDataAdapter daNow;
        private OleDbCommandBuilder cmb;

        /// <summary>
        /// Recreated by every ExeCommand call, so a DataSet returned by ReadData is new for each
        /// query.
        /// </summary>
        private DataSet myDataSet;

        /// <summary>
        /// Fixed initialization vector shared by EncryptDES and DecryptDES; both must use the same
        /// bytes for a value to decrypt back.
        /// </summary>
        private static byte[] iv = new byte[] { 0x12, 0x34, 0x56, 0x78, 0x90, 0xab, 0xcd, 0xef };

        public string ConnectionString
        {
            set
            {
                con_string = value;
            }
        }

        public DataBase()
        { }

        ~DataBase()
        {
            System.GC.Collect();
        }

        /// <summary>
        /// Builds a new connection from con_string rather than reusing the old one. If opening
        /// fails, the error is swallowed and CloseConnection runs, so the failure only shows up
        /// later when the command executes on a closed connection.
        /// </summary>
        public void OpenConnection()
        {
            myConn = new OleDbConnection(con_string);
            try
            {
                if (ConnectionState.Closed == myConn.State)
                    myConn.Open();
            }
            catch (Exception)
            {
                this.CloseConnection();
            }
        }

        /// <summary>
        /// Runs a trivial query and ignores any error from it, then closes the connection only if
        /// it is open. Calling it before any connection exists throws, because myConn is null.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                mycomm = new OleDbCommand("select 1", myConn);
                mycomm.ExecuteNonQuery();
            }
            catch (Exception)
            {

            }
            finally
            {
                if (myConn.State == ConnectionState.Open)
                    myConn.Close();
            }
        }

        public DataSet GetDataSet(string sql)
        {
            return this.ReadData(sql);
        }

        /// <summary>
        /// Precondition: sqlComStr already holds the statement. Opens the connection first, so the
        /// command is bound to the current myConn, and resets myDataSet for ReadData to fill.
        /// </summary>
        public void ExeCommand()
        {
            OpenConnection();
            myDataSet = new DataSet();
            mycomm = new OleDbCommand();
            mycomm.CommandType = CommandType.Text;
            mycomm.CommandText = sqlComStr;
            mycomm.Connection = myConn;
        }

        /// <summary>
        /// Returns null when Fill throws, for example on bad SQL or when the connection never
        /// opened. Callers such as GetRows and Login must expect that null.
        /// </summary>
        public DataSet ReadData(string sql)
        {
            sqlComStr = sql;
            this.ExeCommand();
            daNow = new OleDbDataAdapter(mycomm);
            cmb = new OleDbCommandBuilder(daNow);
            try
            {
                daNow.Fill(myDataSet);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                this.CloseConnection();
            }

            return myDataSet;
        }

        /// <summary>
        /// Any failure yields an empty string, including a null DataSet, a missing table, or a row
        /// or column out of range, so a cell that really is empty looks the same as an error.
        /// </summary>
        public string GetColumn(DataSet ds, int row, int col)
        {
            try
            {
                return ds.Tables[0].Rows[row][col].ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Loads the whole result and copies only one page into a table cloned from its schema;
        /// pages are numbered from 1.
        /// </summary>
        public DataSet GetRows(string sql, int pageIndex, int pageSize)
        {
            DataSet ds = this.GetDataSet(sql);
            DataSet myds = new DataSet();
            DataTable dt = new DataTable();
            // Example: 23 rows, pageIndex 3, pageSize 10 gives firstRow 20. Only 3 rows remain, so
            // pageSize shrinks to 3 and endRow becomes 23. A page past the end makes pageSize
            // negative, and the result is an empty table with the original columns.
            int firstRow = (pageIndex - 1) * pageSize;
            if (ds.Tables[0].Rows.Count - (pageIndex - 1) * pageSize <= pageSize)
            {
                pageSize = ds.Tables[0].Rows.Count - (pageIndex - 1) * pageSize;
            }
            int endRow = firstRow + pageSize;
            dt = ds.Tables[0].Clone();
            int i = 0;
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (i >= firstRow && i < endRow)
                {
                    dt.Rows.Add(dr.ItemArray);
                }
                i++;
            }
            myds.Tables.Add(dt);
            return myds;
        }

        /// <summary>
        /// Returns true when at least one row was affected and false when none were. Errors from
        /// executing are thrown on to the caller after the connection is closed.
        /// </summary>
        public bool Update(string sql)
        {
            try
            {
                sqlComStr = sql;
                this.ExeCommand();
                if (mycomm.ExecuteNonQuery() != 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                this.CloseConnection();
            }
            return false;
        }

        /// <summary>
        /// Reports its outcome as text: "success" when rows were affected, "fail" when none were,
        /// or the full exception text when executing throws.
        /// </summary>
        public string Delete(string sql)
        {
            try
            {
                sqlComStr = sql;
                this.ExeCommand();
                if (mycomm.ExecuteNonQuery() != 0)
                {
                    return "success";
                }
            }
            catch (Exception e)
            {
                return e.ToString();
            }
            finally
            {
                this.CloseConnection();
            }
            return "fail";
        }

        /// <summary>
        /// Like Update, but every exception becomes false, so an error cannot be told apart from
        /// zero affected rows.
        /// </summary>
        public bool Add(string sql)
        {
            try
            {
                sqlComStr = sql;
                this.ExeCommand();
                if (mycomm.ExecuteNonQuery() != 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                this.CloseConnection();
            }
            return false;
        }

        /// <summary>
        /// Fills dataset_batch using the SQL left in sqlComStr, then appends a new row for each row
        /// of the first table in dataset, copying cells by column position as strings. The command
        /// builder then lets Update insert the new rows. Returns the elapsed whole seconds on
        /// success, -1 if a cell cannot be assigned (for example a type or column mismatch), and -2
        /// for any other failure.
        /// </summary>
        public int InsertBatch(DataSet dataset_batch, DataSet dataset)
        {
            DateTime start = System.DateTime.Now;
            try
            {
                this.ExeCommand();
                daNow = new OleDbDataAdapter(mycomm);
                daNow.Fill(dataset_batch);
                cmb = new OleDbCommandBuilder(daNow);
                for (int i = 0; i < dataset.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = dataset_batch.Tables[0].NewRow();
                    for (int c = 0; c < dataset.Tables[0].Columns.Count; c++)
                    {
                        try
                        {
                            dr[c] = dataset.Tables[0].Rows[i][c].ToString();
                        }
                        catch (Exception)
                        {
                            return -1;
                        }
                    }
                    dataset_batch.Tables[0].Rows.Add(dr);
                }
                daNow.Update(dataset_batch);
            }
            catch (Exception)
            {
                return -2;
            }
            finally
            {
                CloseConnection();
            }
            return Convert.ToInt32((System.DateTime.Now - start).TotalSeconds);
        }

        /// <summary>
        /// Trims the input and removes every single quote, semicolon and equals sign. Example: "
        /// a='b'; " becomes "ab". A null input throws.
        /// </summary>
        public string FilterStr(string Str)
        {
            Str = Str.Trim();
            Str = Str.Replace("'", "");
            Str = Str.Replace(";", "");
            Str = Str.Replace("=", "");
            return Str;
        }

        /// <summary>
        /// Linear search; an empty array always gives false.
        /// </summary>
        public bool IsExist(int i, int[] ints)
        {
            for (int j = 0; j < ints.Length; j++)
                if (ints[j] == i)
                    return true;
            return false;
        }

        public bool IsExist(string str, string[] strs)
        {
            for (int j = 0; j < strs.Length; j++)
                if (strs[j] == str)
                    return true;
            return false;
        }

        /// <summary>
        /// Joins the values into a comma-separated list for a VALUES clause. Positions listed in
        /// flags are copied raw, and all others are single-quoted with embedded quotes doubled.
        /// Example: datas {"5","o'k"} with flags {0} gives 5,'o''k'. Having more flags than values
        /// returns "insertargserror", and an empty datas gives an empty string.
        /// </summary>
        public string InsertString(string[] datas, int[] flags)
        {
            if (flags.Length > datas.Length)
            {
                return "insertargserror";
            }
            string result = string.Empty;
            string str = string.Empty;
            try
            {
                for (int i = 0; i < datas.Length; i++)
                {
                    if (i != datas.Length - 1)
                    {
                        if (IsExist(i, flags))
                        {
                            str = datas[i] + @",";
                        }
                        else
                        {
                            str = @"'" + EscapeSqlLiteral(datas[i]) + @"',";
                        }
                    }
                    else
                    {
                        if (IsExist(i, flags))
                        {
                            str = datas[i];
                        }
                        else
                        {
                            str = @"'" + EscapeSqlLiteral(datas[i]) + @"'";
                        }
                    }
                    result = result + str;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Quotes every value in the same way as the flagged overload. Example: {"a","b"} gives
        /// 'a','b'.
        /// </summary>
        public string InsertString(string[] datas)
        {
            string result = string.Empty;
            string str = string.Empty;
            try
            {
                for (int i = 0; i < datas.Length; i++)
                {
                    if (i != datas.Length - 1)
                    {
                        str = @"'" + EscapeSqlLiteral(datas[i]) + @"',";
                    }
                    else
                    {
                        str = @"'" + EscapeSqlLiteral(datas[i]) + @"'";
                    }
                    result = result + str;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Builds a SET list of field=value pairs, quoting and escaping each value unless its index
        /// appears in flags. Example: fields {"age","name"}, values {"5","o'k"}, flags {0} gives
        /// age=5,name='o''k'. Field names are inserted as given. Returns "updatelengtherror" when
        /// the array lengths differ and "updateargserror" when flags is longer than fields.
        /// </summary>
        public string UpdateString(string[] fields, string[] values, int[] flags)
        {
            if (fields.Length != values.Length)
            {
                return "updatelengtherror";
            }
            if (flags.Length > fields.Length)
            {
                return "updateargserror";
            }
            string result = string.Empty;
            for (int i = 0; i < fields.Length; i++)
            {
                if (i != fields.Length - 1)
                {
                    if (IsExist(i, flags))
                    {
                        result = result + fields[i] + @"=" + values[i] + ",";
                    }
                    else
                    {
                        result = result + fields[i] + @"='" + EscapeSqlLiteral(values[i]) + @"',";
                    }
                }
                else
                {
                    if (IsExist(i, flags))
                    {
                        result = result + fields[fields.Length - 1] + @"=" + values[fields.Length - 1];
                    }
                    else
                    {
                        result = result + fields[fields.Length - 1] + @"='" + EscapeSqlLiteral(values[fields.Length - 1]) + @"'";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Quotes every value. There must be at least one field: with empty arrays the final
        /// fields[fields.Length - 1] throws IndexOutOfRangeException.
        /// </summary>
        public string UpdateString(string[] fields, string[] values)
        {
            if (fields.Length != values.Length)
            {
                return "updatelengtherror";
            }
            string result = string.Empty;
            for (int i = 0; i < fields.Length - 1; i++)
            {
                result = result + fields[i] + @"='" + EscapeSqlLiteral(values[i]) + @"',";
            }
            result = result + fields[fields.Length - 1] + @"='" + EscapeSqlLiteral(values[fields.Length - 1]) + @"'";
            return result;
        }

        /// <summary>
        /// Copies the source file to BackUpPath\buckUPName.mdb and overwrites any existing file.
        /// Every error becomes false.
        /// </summary>
        public bool BackUpAccess(string sourceFileName, string buckUPName, string BackUpPath)
        {
            bool flag = false;
            try
            {
                File.Copy(sourceFileName, BackUpPath.Trim() + "\\" + buckUPName + ".mdb", true);
                flag = true;
            }
            catch (Exception)
            {
            }
            return flag;
        }

        /// <summary>
        /// Maps ../data/&lt;DataBaseName&gt;.mdb through a new Page's Server, which depends on a
        /// current HTTP request, and overwrites that file with the backup. Every error, including a
        /// missing request context, becomes false.
        /// </summary>
        public bool RestoreAccess(string DataBaseName, string BackUpPath)
        {
            bool flag = false;
            try
            {
                Page page = new Page();
                File.Copy(BackUpPath.Trim(), page.Server.MapPath("../data/" + DataBaseName + ".mdb"), true);
                flag = true;
            }
            catch (Exception)
            {
            }
            return flag;
        }

        /// <summary>
        /// Swaps the first and last characters, then recurses into the middle only while it is
        /// longer than three characters. Example: "abcdef" has middle "bcde", which becomes "ecdb",
        /// giving "fecdba". For "abcde" the middle "bcd" is kept as is, giving "ebcda".
        /// </summary>
        private string SwapEnds(string s)
        {
            if (s.Length < 2)
                return s;
            else
            {
                string s1 = s.Substring(0, 1);
                string s2 = s.Substring(s.Length - 1, 1);
                string s3 = s.Substring(1, s.Length - 2);
                if (s3.Length > 3)
                    s3 = SwapEnds(s3);
                return s2 + s3 + s1;
            }
        }

        /// <summary>
        /// Builds a string for MD5 from the reordered input followed by the decimal codes of its
        /// characters. The result is the hex digest from FormsAuthentication, so equal inputs
        /// always give equal hashes.
        /// </summary>
        public string Encrypt(object obj)
        {
            string inputStr = obj.ToString();
            // Holds one more byte than there are characters, and that last byte stays 0. Example:
            // "ab" is reordered to "ba", its bytes are 98, 97, 0, and the text that gets hashed is
            // "ba98970".
            byte[] chArr = new byte[inputStr.Length + 1];
            int n = 0;
            if (inputStr.Length > 1)
                inputStr = SwapEnds(inputStr);
            foreach (char c in inputStr)
            {
                // Casting keeps only the low 8 bits, so characters above 255 share codes with
                // other characters.
                chArr[n] = (byte)c;
                n++;
            }
            foreach (byte b in chArr)
                inputStr += b.ToString();
            return FormsAuthentication.HashPasswordForStoringInConfigFile(inputStr, "MD5").Trim();
        }

        /// <summary>
        /// Returns true as soon as one row matches every info value in order against columns 0 to
        /// info.Length - 1, compared as strings. A failed query (null DataSet), too few columns, or
        /// an empty info array all give false.
        /// </summary>
        public bool Login(string sql, string[] info)
        {
            DataSet myds = this.GetDataSet(sql);
            int OKNum = 0;
            try
            {
                for (int i = 0; i < myds.Tables[0].Rows.Count; i++)
                {
                    OKNum = 0;
                    for (int j = 0; j < info.Length; j++)
                    {
                        if (myds.Tables[0].Rows[i][j].ToString() == info[j])
                        {
                            OKNum++;
                            if (OKNum == info.Length)
                                return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Wraps a name in SQL Server brackets and doubles any closing bracket; null becomes [].
        /// </summary>
        private string QuoteSqlName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted T-SQL literal; null becomes
        /// an empty string.
        /// </summary>
        private string EscapeSqlLiteral(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Wraps a name in MySQL backticks and doubles any backtick inside it.
        /// </summary>
        private string QuoteMySqlName(string name)
        {
            return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
        }

        /// <summary>
        /// Uses the MySQL connector's own escaping for values placed inside single-quoted literals;
        /// null becomes an empty string.
        /// </summary>
        private string EscapeMySqlLiteral(string value)
        {
            return MySqlHelper.EscapeString(value ?? string.Empty);
        }

        /// <summary>
        /// Creates a database on the local default SQL Server instance through master, using the
        /// credentials given. It then calls the private MSSQLUpdate to add a login named dbName
        /// with password dbpwd and make it db_owner. A failure to open the connection is thrown
        /// rather than returned as false.
        /// </summary>
        public bool MSSQLCreate(string user, string password, string dbName, string dbpwd, string storePath, int mdfSize, int logSize)
        {
            // A log size below 1 MB is raised to 1; mdfSize is used as given.
            if (logSize < 1)
                logSize = 1;
            string sqlStr = "Provider=SQLOLEDB; Data Source=.;Initial Catalog=master;User ID=" + user + ";Password=" + password + ";";
            OleDbConnection conn = new OleDbConnection(sqlStr);
            if (conn.State != ConnectionState.Open)
                conn.Open();
            // Data and log files go in storePath. Example: dbName "shop" and storePath "D:\db"
            // give D:\db\shop.mdf and D:\db\shop_log.ldf, with logical names shop and shop_log,
            // and both grow by 1%.
            sqlStr = "USE master CREATE DATABASE " + QuoteSqlName(dbName)
                + " ON PRIMARY (NAME=" + QuoteSqlName(dbName) + ","
                + "FILENAME='" + EscapeSqlLiteral(storePath) + "\\" + EscapeSqlLiteral(dbName) + ".mdf',SIZE=" + mdfSize + "MB,FILEGROWTH=1%)"
                + " LOG ON (NAME= " + QuoteSqlName(dbName + "_log") + ",FILENAME='" + EscapeSqlLiteral(storePath) + "\\" + EscapeSqlLiteral(dbName) + "_log.ldf', SIZE=" + logSize + "MB,FILEGROWTH=1%)";
            OleDbCommand cmd = new OleDbCommand(sqlStr, conn);
            try
            {
                cmd.ExecuteNonQuery();
                // The database is passed as both dbName and userName, so the login's default
                // database and the connection's catalog are the new database.
                if (MSSQLUpdate(user, password, dbName, dbpwd, dbName))
                    return true;
                return false;
            }
            catch (OleDbException)
            {
                return false;
            }
            finally
            {
                // Runs whether or not creation succeeded; if this cleanup query throws, its
                // exception replaces the method's return value.
                cmd = new OleDbCommand("select 1", conn);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        /// <summary>
        /// Drops the database through master, then removes the login and user of the same name
        /// through the admin connection. Once the drop succeeds it returns true, whatever the login
        /// removal returns.
        /// </summary>
        public bool MSSQLDrop(string user, string password, string dbName)
        {
            string sqlStr = "Provider=SQLOLEDB; Data Source=.;Initial Catalog=master;User ID=" + user + ";Password=" + password + ";";
            OleDbConnection conn = new OleDbConnection(sqlStr);
            if (conn.State != ConnectionState.Open)
                conn.Open();
            sqlStr = "USE master drop database " + QuoteSqlName(dbName);
            OleDbCommand cmd = new OleDbCommand(sqlStr, conn);
            try
            {
                cmd.ExecuteNonQuery();

                DeleteSqlLogin(dbName);
                return true;
            }
            catch (OleDbException)
            {
                return false;
            }
            finally
            {
                cmd = new OleDbCommand("select 1", conn);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }
        /// <summary>
        /// Connects with userName as the initial catalog so that sp_adduser adds the user to that
        /// database. In one batch it creates login dbName (password dbpwd, default database
        /// userName) and maps it to a database user of the same name in the db_owner role.
        /// </summary>
        private bool MSSQLUpdate(string user, string password, string dbName, string dbpwd, string userName)
        {
            string strCon = "Provider=SQLOLEDB; Data Source=.;Initial Catalog=" + userName + ";User ID=" + user + ";Password=" + password + ";";
            string sqlStr = "EXEC sp_addlogin  " + QuoteSqlName(dbName) + ",'" + EscapeSqlLiteral(dbpwd) + "','" + EscapeSqlLiteral(userName) + "'" + "exec sp_adduser " + QuoteSqlName(dbName) + "," + QuoteSqlName(dbName) + ",db_owner";
            OleDbConnection conn = new OleDbConnection(strCon);
            if (conn.State != ConnectionState.Open)
                conn.Open();
            OleDbCommand cmd = new OleDbCommand(sqlStr, conn);
            try
            {
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (OleDbException)
            {
                return false;
            }
            finally
            {
                cmd = new OleDbCommand("select 1", conn);
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }
        /// <summary>
        /// Uses the connection string stored under the "MSSQLAdminConnection" app setting. The drop
        /// statements run on the admin connection's own database context.
        /// </summary>
        private bool DeleteSqlLogin(string userName)
        {
            string strConn = ConfigurationManager.AppSettings["MSSQLAdminConnection"];

            SqlConnection sqlConn = new SqlConnection(strConn);
            if (sqlConn.State != ConnectionState.Open)
                sqlConn.Open();
            string sqlStr = "Drop login "+QuoteSqlName(userName)+" Drop user "+QuoteSqlName(userName);
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = sqlConn;
            cmd.CommandText = sqlStr;
            try
            {
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (SqlException)
            {
                return false;
            }
            finally
            {
                cmd = new SqlCommand("select 1", sqlConn);
                cmd.ExecuteNonQuery();
                sqlConn.Close();
            }
        }

        /// <summary>
        /// Runs three steps in order: sets the database offline (state true) or online (state
        /// false), changes the login password from oldPwd to newPwd, and then, only when size is
        /// positive, caps the data file's maximum size in MB. The results of the first two steps
        /// are ignored. The return value is true only if the size change succeeds, so size 0 always
        /// gives false.
        /// </summary>
        public bool MSSQLUpdate(string user, string pwd, string oldPwd, string newPwd, string dbName, string path, int size, bool state)
        {
            MSSQLOff(dbName, state);

            ChangeSQLPassword(dbName, oldPwd, newPwd);

            string sqlStr = "Provider=SQLOLEDB; Data Source=.;Initial Catalog=master;User ID=" + user + ";Password=" + pwd + ";";
            OleDbConnection conn = new OleDbConnection(sqlStr);
            if (conn.State != ConnectionState.Open)
                conn.Open();
            if (size > 0)
            {
                // The logical file name is taken to be dbName, which matches how MSSQLCreate names
                // the data file.
                sqlStr = "USE master alter database " + QuoteSqlName(dbName)
                    + " modify file(name=" + QuoteSqlName(dbName) + ",maxsize=" + size + "MB);";
                OleDbCommand cmd = new OleDbCommand(sqlStr, conn);
                try
                {
                    cmd.ExecuteNonQuery();
                    return true;
                }
                catch (OleDbException)
                {
                    return false;
                }
                finally
                {
                    cmd = new OleDbCommand("select 1", conn);
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
            }
            conn.Close();
            return false;
        }
        /// <summary>
        /// Calls sp_password through the admin connection to replace oldPwd with newPwd for the
        /// login named dbName. SQL errors give false.
        /// </summary>
        private bool ChangeSQLPassword(string dbName, string oldPwd, string newPwd)
        {
            string strConn = ConfigurationManager.AppSettings["MSSQLAdminConnection"];
            SqlConnection sqlConn = new SqlConnection(strConn);
            if (sqlConn.State != ConnectionState.Open)
                sqlConn.Open();
            string sqlStr = "EXEC sp_password '"+EscapeSqlLiteral(oldPwd)+"','"+EscapeSqlLiteral(newPwd)+"','"+EscapeSqlLiteral(dbName)+"'";
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = sqlConn;
            cmd.CommandText = sqlStr;
            try
            {
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (SqlException)
            {
                return false;
            }
            finally
            {
                cmd = new SqlCommand("select 1",sqlConn);
                cmd.ExecuteNonQuery();
                sqlConn.Close();
            }
        }
        /// <summary>
        /// Going offline with rollback immediate ends open transactions on the database instead of
        /// waiting for them. Both directions run through the admin connection string.
        /// </summary>
        public bool MSSQLOff(string dbName, bool isOff)
        {
            string strConn = ConfigurationManager.AppSettings["MSSQLAdminConnection"];
            SqlConnection sqlConn = new SqlConnection(strConn);
            if (sqlConn.State != ConnectionState.Open)
                sqlConn.Open();
            string sqlstr = "";
            if (isOff)
                sqlstr = "USE master alter database " + QuoteSqlName(dbName) + " set offline with rollback immediate";
            else
                sqlstr = "USE master alter database " + QuoteSqlName(dbName) + " set online with override";
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = sqlConn;
            cmd.CommandText = sqlstr;
            try
            {
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (SqlException)
            {
                return false;
            }
            finally
            {
                cmd = new SqlCommand("select 1", sqlConn);
                cmd.ExecuteNonQuery();
                sqlConn.Close();
            }
        }
        /// <summary>
        /// Tests credentials by opening a connection to the MySQL server on localhost at the given
        /// port; any error gives false.
        /// </summary>
        public bool ConnectionMySQL(string user, string password, int port)
        {
            string sqlStr = "Server=localhost;User ID=" + user + ";Password=" + password + ";Port=" + port + ";Character Set=gb2312;Connect Timeout=30;";
            MySqlConnection conn = new MySqlConnection(sqlStr);
            try
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                conn.Close();
            }
        }
        /// <summary>
        /// Tests credentials by opening a connection to master on the local SQL Server; any error
        /// gives false.
        /// </summary>
        public bool ConnectionMSSQL(string user, string password)
        {
            string str = "Provider=SQLOLEDB; Data Source=(local);Initial Catalog=master;User ID=" + user + ";Password=" + password + ";";
            OleDbConnection cn = new OleDbConnection(str);
            try
            {
                cn.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                cn.Close();
            }
        }
        /// <summary>
        /// Creates a MySQL database named user and grants an account of the same name at localhost
        /// all privileges on it, with password pwd. If the grant fails after the database was
        /// created, the database stays and the method returns false.
        /// </summary>
        public bool MYSQLCreate(string admin, string password, string user, string pwd)
        {
            string sqlStr = "Server=localhost;User ID=" + admin + ";Password=" + password + ";Character Set=gb2312;Connect Timeout=30;";
            MySqlConnection conn = new MySqlConnection(sqlStr);
            MySqlCommand cmd = new MySqlCommand();
            cmd.Connection = conn;
            try
            {
                conn.Open();
                cmd.CommandText = "CREATE DATABASE " + QuoteMySqlName(user);
                cmd.ExecuteNonQuery();
                cmd.CommandText = "grant all privileges on " + QuoteMySqlName(user) + ".* to '" + EscapeMySqlLiteral(user) + "'@'localhost' identified by '" + EscapeMySqlLiteral(pwd) + "'";
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Privileges are flushed only when the connection actually opened; a failure here
                // would be thrown out of the finally block.
                if (conn.State == ConnectionState.Open)
                {
                    cmd.CommandText = "flush privileges";
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Drops the account dbName@localhost before dropping the database. If the account drop
        /// fails, the database is left in place and false is returned.
        /// </summary>
        public bool MYSQLDel(string admin, string pwd, string dbName)
        {
            string sqlStr = "Server=localhost;User ID=" + admin + ";Password=" + pwd + ";Character Set=gb2312;Connect Timeout=30;";
            MySqlConnection conn = new MySqlConnection(sqlStr);
            MySqlCommand cmd = new MySqlCommand();
            cmd.Connection = conn;
            try
            {
                conn.Open();
                cmd.CommandText = "DROP USER '" + EscapeMySqlLiteral(dbName) + "'@'localhost';";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "DROP DATABASE " + QuoteMySqlName(dbName) + ";";
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    cmd.CommandText = "flush privileges";
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Grants (isGrant true, with password pwd) or revokes all privileges on database dbName
        /// for the account of the same name at localhost.
        /// </summary>
        public bool MYSQLRights(string admin, string password, string dbName, string pwd, bool isGrant)
        {
            string sqlStr = "Server=localhost;User ID=" + admin + ";Password=" + password + ";Character Set=gb2312;Connect Timeout=30;";
            MySqlConnection conn = new MySqlConnection(sqlStr);
            MySqlCommand cmd = new MySqlCommand();
            cmd.Connection = conn;
            try
            {
                conn.Open();
                if (isGrant)
                    cmd.CommandText = "grant all privileges on " + QuoteMySqlName(dbName) + ".* to '" + EscapeMySqlLiteral(dbName) + "'@'localhost' identified by '" + EscapeMySqlLiteral(pwd) + "'";
                else
                    cmd.CommandText = "revoke all privileges on " + QuoteMySqlName(dbName) + ".* from '" + EscapeMySqlLiteral(dbName) + "'@'localhost'";
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                {
                    cmd.CommandText = "flush privileges";
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }
        /// <summary>
        /// The key is the first 8 characters of encryptKey encoded as UTF-8, used with the shared
        /// iv; the ciphertext is returned as Base64. On any error, such as a key shorter than 8
        /// characters or a non-ASCII key whose 8 characters encode to more than 8 bytes, the
        /// plaintext is returned unchanged.
        /// </summary>
        public string EncryptDES(string encryptString, string encryptKey)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
                byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, iv), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Convert.ToBase64String(mStream.ToArray());
            }
            catch
            {
                return encryptString;
            }
        }

        /// <summary>
        /// Reverses EncryptDES with the same key rule and iv. Input that is not valid Base64, or
        /// that was encrypted with a different key, makes the decryption throw.
        /// </summary>
        public string DecryptDES(string decryptString, string decryptKey)
        {
            try
            {
                byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider();
                MemoryStream mStream = new MemoryStream();
                CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateDecryptor(rgbKey, iv), CryptoStreamMode.Write);
                cStream.Write(inputByteArray, 0, inputByteArray.Length);
                cStream.FlushFinalBlock();
                return Encoding.UTF8.GetString(mStream.ToArray());
            }
            catch
            {
                // Returns the input unchanged on failure, so callers cannot tell from the result
                // alone whether decryption happened.
                return decryptString;
            }
        }

        /// <summary>
        /// Returns a value in [minValue, maxValue) from four random bytes taken modulo the range
        /// size. An empty or reversed range returns minValue.
        /// </summary>
        private static int NextRandom(RandomNumberGenerator random, int minValue, int maxValue)
        {
            if (maxValue <= minValue)
                return minValue;
            byte[] buffer = new byte[4];
            random.GetBytes(buffer);
            uint value = BitConverter.ToUInt32(buffer, 0);
            // Example: minValue 3, maxValue 26 gives 3 plus the random uint modulo 23, so 3 to 25.
            return minValue + (int)(value % (uint)(maxValue - minValue));
        }

        /// <summary>
        /// Builds a string of len lowercase letters. A len above 26 returns "error", and zero or a
        /// negative len gives an empty string.
        /// </summary>
        public string RandomStr(int len)
        {
            if (len > 26)
            {
                return "error";
            }
            string[] array = "a,b,c,d,e,f,g,h,i,j,k,l,m,n,o,p,q,r,s,t,u,v,w,x,y,z".Split(',');
            string str = string.Empty;
            RandomNumberGenerator random = RandomNumberGenerator.Create();
            for (int i = 0; i < len; i++)
            {
                // The lower bound is itself random in [0, i). At position 0 any letter can appear;
                // at position 5 the bound is 0 to 4, so for example a bound of 3 limits the choice
                // to d through z.
                int iRandNum = NextRandom(random, NextRandom(random, 0, i), array.Length);
                str = str + array[iRandNum];
            }
            return str;
        }
    }
}
