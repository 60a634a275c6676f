/*
 * Runs SQL Server stored procedures and raw queries through ADO.NET and turns the results into
 * ZooBase lists, Guid lists or open readers. There are two connection modes. Read methods run on
 * the shared Connection property, which the caller must set and open first, for example with
 * OpenConnection. UpdateXref, ManageParentChild and SaveField instead open their own connection
 * from ConnectionString and close it when they return. When a database call fails, the method
 * records the message in LastError and then either rethrows it wrapped in a new Exception or
 * returns false. Get, Exists and Query hand the still-open reader to the caller, while GetAll and
 * GetByParentId read every row and close the reader themselves.
 */
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;

namespace Zoo.Models.DataAccess
{
    /// <summary>
    /// Holds one shared connection and one connection string, so a single instance should be used
    /// by one caller at a time. Each call overwrites LastError, so read it right after the call
    /// that failed.
    /// </summary>
    public class DataAccessBase
    {
        private SqlConnection _connection;
        /// <summary>
        /// The methods that say the connection is already open run on this connection without
        /// opening it, so it must be assigned and open before they are called.
        /// </summary>
        public SqlConnection Connection { get { return _connection; } set { if (_connection != value) { _connection = value; } } }
        private string _connectionString;
        /// <summary>
        /// Used only by the methods that create their own short-lived connection, so a caller can
        /// run writes while a reader is still open on Connection.
        /// </summary>
        public string ConnectionString { get { return _connectionString; } set { _connectionString = value; } }
        private Guid _id = Guid.Empty;

        #region Member methods
        private string _lastError = string.Empty;
        public string LastError { get { return _lastError; } set { _lastError = value; } }

        /// <summary>
        /// Only stores the string. No connection is created or opened here.
        /// </summary>
        public DataAccessBase(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }

        /// <summary>
        /// Opens a connection to the SQL instance pointed to by the ConnectionString parameter.
        /// </summary>
        /// <param name="ConnectionString">The connection string to use to open a connection.</param>
        public static SqlConnection OpenConnection(string ConnectionString)
        {
            SqlConnection conn = new SqlConnection(ConnectionString);
            conn.Open();
            if (conn.State == System.Data.ConnectionState.Closed)
                return null;
            else
                return conn;
        }
        /// <summary>
        /// If the ExistingConnection exists and is open, it will be closed.
        /// </summary>
        /// <param name="ExistingConnection"></param>
        public static void CloseConnection(SqlConnection ExistingConnection)
        {
            if (ExistingConnection == null || ExistingConnection.State == ConnectionState.Closed) return;
            ExistingConnection.Close();
            ExistingConnection.Dispose();
        }

        /// <summary>
        /// Reads every row of a stored procedure with no parameters into a ZooBase each, marked as
        /// not fully loaded. An empty result gives an empty list. Errors from running the procedure
        /// and from reading the rows are caught separately, and both reach the caller as an
        /// Exception after LastError is set.
        /// </summary>
        public List<ZooBase> GetAll(string Procedure)
        {
            //Connection already open
            if (string.IsNullOrEmpty(Procedure))
            {
                throw new System.ArgumentException("Must not be null", "Procedure");
            }

            LastError = string.Empty;
            List<ZooBase> ret = new List<ZooBase>();
            IDataReader reader = null;
            try
            {
                using (SqlCommand command = new SqlCommand(Procedure, Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // Disposing the command at the end of the using block leaves the reader open,
                    // so the reader is still usable in the loop below.
                    reader = command.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                throw new Exception(string.Format("GetNames method failed - {0}", LastError));
            }

            try
            {
                // The IsClosed check stops the loop if the reader was closed while rows were still
                // being read.
                while (!reader.IsClosed && reader.Read())
                {
                    ZooBase zoo = FillBase(reader);
                    // Rows from a list query are marked as not fully loaded after the fill, so
                    // callers know the object holds only the list columns.
                    zoo.IsFullyLoaded = false;
                    ret.Add(zoo);
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                throw new Exception(string.Format("GetNames method failed - {0}", LastError));
            }
            finally
            {
                // Runs whether or not reading failed, so the shared Connection is free for its
                // next command.
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return ret;
        }

        /// <summary>
        /// The base fields of the reader's current row; a stored date is taken as UTC and shifted to local time.
        /// </summary>
        private static ZooBase FillBase(IDataReader reader)
        {
            Dictionary<string, object> fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                object value = reader.GetValue(i);
                if (value is DateTime date && date.Kind != DateTimeKind.Local) value = TimeZoneInfo.ConvertTimeFromUtc(date, TimeZoneInfo.Local);
                if (!(value is DBNull)) fields[reader.GetName(i)] = value;
            }
            ZooBase zoo = new ZooBase();
            zoo.PrivateFill(fields);
            return zoo;
        }

        public List<ZooBase> GetAll(string Procedure, string modelType)
        {
            //Connection already open
            if (string.IsNullOrEmpty(Procedure))
            {
                throw new System.ArgumentException("Must not be null", "Procedure");
            }

            LastError = string.Empty;
            List<ZooBase> ret = new List<ZooBase>();
            IDataReader reader = null;
            try
            {
                using (SqlCommand command = new SqlCommand(Procedure, Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.Add(new SqlParameter()
                    {
                        Value = modelType != null ? modelType : "",
                        ParameterName = "@ModelType",
                        DbType = DbType.String
                    });

                    reader = command.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                throw new Exception(string.Format("GetNames method failed - {0}", LastError));
            }

            try
            {
                while (!reader.IsClosed && reader.Read())
                {
                    ZooBase zoo = FillBase(reader);
                    zoo.IsFullyLoaded = false;
                    ret.Add(zoo);
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                throw new Exception(string.Format("GetNames method failed - {0}", LastError));
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return ret;
        }

        public IDataReader Get(string procedure, Guid id = new Guid(), string IdField = "@Id")
        {
            //Connection already open
            if (string.IsNullOrEmpty(procedure)) throw new System.ArgumentException("Must not be null", "procedure");

            LastError = string.Empty;
            IDataReader reader = null;
            try
            {
                using (SqlCommand command = new SqlCommand(procedure, Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    if (id != Guid.Empty)
                    {
                        command.Parameters.AddWithValue(IdField, id);
                    }
                    reader = command.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                throw new Exception(string.Format("Get method failed - {0}", LastError));
            }
            finally
            {
            }

            return reader;
        }
        /// <summary>
        /// Adds a link row through a procedure whose name is XrefTable followed by
        /// "AddChildToParent"; for example, "Exhibit" gives "ExhibitAddChildToParent". An empty
        /// table name or an empty Guid returns false with LastError set and makes no database call.
        /// A database failure throws instead. Index is passed through unchanged, including the
        /// default of -1.
        /// </summary>
        public bool UpdateXref(string XrefTable, Guid ParentId, Guid ChildId, int Index = -1)
        {

            LastError = string.Empty;

            if (string.IsNullOrEmpty(XrefTable))
            {
                LastError = "Parameter XrefTable must not be null";
                return false;
            }
            if (ParentId == Guid.Empty)
            {
                LastError = "Parameter Parentid must not be Guid.Empty";
                return false;
            }
            if (ChildId == Guid.Empty)
            {
                LastError = "Parameter ChildId must not be Guid.Empty";
                return false;
            }

            // Uses its own connection from ConnectionString rather than the shared Connection, and
            // disposing it at the end of the using block closes it.
            using (SqlConnection ncon = new SqlConnection(ConnectionString))
            {
                if (ncon.State == ConnectionState.Closed) ncon.Open();

                try
                {
                    using (SqlCommand command = new SqlCommand(XrefTable + "AddChildToParent", ncon))
                    {
                        command.CommandType = CommandType.StoredProcedure;

                        command.Parameters.AddWithValue("@ParentId", ParentId);
                        command.Parameters.AddWithValue("@ChildId", ChildId);
                        command.Parameters.AddWithValue("@Index", Index);

                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                    throw new Exception(string.Format("UpdateXref method failed - {0}", LastError));
                }
            }
            return true;
        }

        public bool ManageParentChild(string Procedure, Guid ParentId, Guid ChildId)
        {
            //Connection already open
            if (string.IsNullOrEmpty(Procedure)) throw new System.ArgumentException("Must not be null", "procedure");

            using (SqlConnection ncon = new SqlConnection(ConnectionString))
            {
                if (ncon.State == ConnectionState.Closed) ncon.Open();

                try
                {
                    using (SqlCommand command = new SqlCommand(Procedure, ncon))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@ParentId", ParentId);
                        command.Parameters.AddWithValue("@ChildId", ChildId);
                        command.ExecuteNonQuery();
                    }
                }
                catch (Exception ex)
                {
                    LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                    throw new Exception(string.Format("AddDeleteChildToFromParent method failed - {0}", LastError));
                }
            }
            return true;
        }
        public List<Guid> GetByParentId(string Procedure, Guid Id)
        {
            //Connection already open
            List<Guid> ret = new List<Guid>();
            if (string.IsNullOrEmpty(Procedure))
            {
                throw new System.ArgumentException("Must not be null", "Procedure");
            }

            IDataReader reader = null;
            try
            {
                using (SqlCommand command = new SqlCommand(Procedure, Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@ParentId", Id);
                    reader = command.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                throw new Exception(string.Format("GetByParentId method failed - {0}", LastError));
            }

            try
            {
                while (!reader.IsClosed && reader.Read())
                {
                    ret.Add(reader.GetGuid(reader.GetOrdinal("ID")));
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                throw new Exception(string.Format("GetByParentId method failed - {0}", LastError));
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return ret;
        }
        /// <summary>
        /// Passes a column name and value to the procedure and returns its open reader, which the
        /// caller reads to find matches and must close. fieldValue is sent as given, while
        /// fieldName must not be empty.
        /// </summary>
        public IDataReader Exists(string Procedure, string fieldName, string fieldValue)
        {
            //Connection already open
            if (string.IsNullOrEmpty(Procedure)) throw new System.ArgumentException("Must not be null", "procedure");
            if (string.IsNullOrEmpty(fieldName)) throw new System.ArgumentException("Must not be null", "fieldName");


            IDataReader reader = null;
            try
            {
                using (SqlCommand command = new SqlCommand(Procedure, Connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@FieldName", fieldName);
                    command.Parameters.AddWithValue("@FieldValue", fieldValue);
                    reader = command.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                throw new Exception(string.Format("Get method failed - {0}", LastError));
            }
            finally
            {
            }

            return reader;
        }

        public bool SaveField(string Procedure, Guid Id, string Field, object Value, DbType type)
        {
            bool val = true;
            //Connection already open
            if (string.IsNullOrEmpty(Procedure)) throw new System.ArgumentException("Must not be null", "procedure");

            IDataReader reader = null;
            using (SqlConnection ncon = new SqlConnection(ConnectionString))
            {
                if (ncon.State == ConnectionState.Closed) ncon.Open();
                try
                {
                    using (SqlCommand command = new SqlCommand(Procedure, ncon))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("Id", Id);
                        command.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = Field,
                            Value = Value,
                            DbType = type
                        });
                        // Any result set is not read, and the finally block closes the reader
                        // before the connection is disposed.
                        reader = command.ExecuteReader();
                    }
                }
                catch (Exception ex)
                {
                    // LastError already contains the method name here, unlike the other methods,
                    // because nothing is rethrown and this is the only report of the failure.
                    LastError = string.Format("SaveField method failed - Message: {0} InnerException: {1}", ex.Message, ex.InnerException);
                    val = false;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// Runs the text as a plain SQL command (the default CommandType.Text) on the shared
        /// Connection and returns the open reader for the caller to close. On failure, LastError
        /// includes the SQL text to help diagnosis.
        /// </summary>
        public IDataReader Query(string SQL)
        {
            if (string.IsNullOrEmpty(SQL)) throw new System.ArgumentException("Must not be null", "procedure");
            IDataReader reader = null;

            try
            {
                using (SqlCommand command = new SqlCommand(SQL, Connection))
                {
                    reader = command.ExecuteReader();
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Query {2}. Error Message: {0} InnerException: {1}", ex.Message, ex.InnerException, SQL);
                throw new Exception(string.Format("Query method failed - {0}.", LastError));
            }
            finally
            {
            }

            return reader;
        }
        /// <summary>
        /// Copies a binary column of the reader's current row into one array, 8192 bytes at a time.
        /// The loop stops after the first read that returns fewer bytes than the buffer holds. For
        /// example, 20000 bytes are read as 8192, 8192 and then 3616. For exactly 16384 bytes there
        /// is a final read of 0 bytes, which writes nothing and ends the loop.
        /// </summary>
        public byte[] GetBytes(IDataReader reader, string Field)
        {
            const int bufferSize = 8192;
            int ordinal = reader.GetOrdinal(Field);
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] outByte = new byte[bufferSize];
                long fieldOffset = 0;
                long retval;

                do
                {
                    // fieldOffset advances by the count actually returned, so each read continues
                    // where the previous one ended.
                    retval = reader.GetBytes(ordinal, fieldOffset, outByte, 0, outByte.Length);
                    stream.Write(outByte, 0, (int)retval);
                    fieldOffset += retval;
                }
                while (retval == outByte.Length);
                return stream.ToArray();
            }
        }

        #endregion
    }
}
