/*
 * Reads and writes Aquarium rows through named stored procedures, using the Connection, LastError
 * and reader helpers (Get, Exists, Query) inherited from DataAccessBase. Each read obtains a data
 * reader, either from a base helper or from its own SqlCommand, and passes it to Fill, which maps
 * known columns into a dictionary for Aquarium.PrivateFill; the reader is closed afterwards. Most
 * reads catch every exception, record it in the shared LastError and return an empty list, a blank
 * Aquarium or false, so callers have to inspect LastError to tell failure from "no data". Delete
 * and ExecuteCustomStoredProcedure throw instead. Save writes dates as UTC text and takes back the
 * server-assigned Id, Version and VersionId, while Fill turns stored dates into local time.
 */
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;

namespace Zoo.Models.DataAccess
{
    public class AquariumDA : DataAccessBase
    {
        public AquariumDA(string ConnectionString) : base(ConnectionString)
        {

        }

        /// <summary>
        /// Runs AquariumGetAll and maps every returned row; on any error the result is an empty
        /// list and LastError holds the exception text.
        /// </summary>
        public List<Aquarium> GetAll()
        {
            // Clearing LastError first means a message left by an earlier call is not mistaken for
            // a failure of this one.
            LastError = string.Empty;
            List<Aquarium> Aquariums = new List<Aquarium>();
            IDataReader reader = null;

            try
            {
                string Procedure = "AquariumGetAll";
                // Guid.Empty is passed because the base Get helper takes an id and a parameter
                // name; what AquariumGetAll does with that value is decided by the procedure.
                reader = Get(Procedure, Guid.Empty, "@Id");
                Aquariums = Fill(reader);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AquariumDA.GetAll(). {0}", ex.ToString());
                // If Fill threw, Aquariums still refers to the empty list created above, so the
                // caller gets no partial rows.
                return Aquariums;
            }
            finally
            {
                if (reader != null)
                {
                    // Runs on success and on failure alike, so the reader is closed even though
                    // Fill also closes it on its own path.
                    reader.Close();
                    reader.Dispose();
                }
            }

            return Aquariums;
        }

        /// <summary>
        /// Returns a new, blank Aquarium rather than null when no row matches or the call fails, so
        /// callers must check LastError or the returned Id.
        /// </summary>
        public Aquarium Get(Guid id)
        {
            LastError = string.Empty;
            Aquarium ret = new Aquarium();
            IDataReader reader = null;

            try
            {
                string Procedure = "AquariumGetById";
                reader = Get(Procedure, id, "@Id");
                List<Aquarium> Aquariums = Fill(reader);
                // Only the first row is used; any further rows from AquariumGetById are dropped.
                if (Aquariums.Count > 0) ret = Aquariums[0];
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AquariumDA.Get( {0} ). {1}", id, ex.ToString());
                return ret;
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
        /// Field lookup goes through the reader-returning Exists helper of the base class with
        /// AquariumGetByField, not through the bool Exists method below.
        /// </summary>
        public List<Aquarium> Get(string fieldName, string fieldValue)
        {
            LastError = string.Empty;
            List<Aquarium> Aquariums = new List<Aquarium>();
            IDataReader reader = null;

            try
            {
                string Procedure = "AquariumGetByField";
                reader = this.Exists(Procedure, fieldName, fieldValue);
                Aquariums = Fill(reader);
            }
            catch (Exception ex)
            {
                // The message names the method GetByField, which is the text to search for in
                // logs.
                LastError = string.Format("Error calling AquariumDA.GetByField( {0}, {1} ). {2}", fieldName, fieldValue, ex.ToString());
                return Aquariums;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return Aquariums;
        }


        public List<Aquarium> QueryAll(string SQL)
        {
            LastError = string.Empty;
            List<Aquarium> Aquariums = new List<Aquarium>();
            IDataReader reader = null;

            try
            {
                // The SQL text goes to the base Query helper unchanged; Fill matches result
                // columns by name, so only columns it recognises reach the model and the rest are
                // ignored.
                reader = this.Query(SQL);
                Aquariums = Fill(reader);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AquariumDA.QueryAll( {0} ). {1}", SQL, ex.ToString());
                return Aquariums;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return Aquariums;
        }

        /// <summary>
        /// Each row becomes its own Aquarium, one per stored version, in whatever order
        /// AquariumGetAllVersionById returns them.
        /// </summary>
        public List<Aquarium> GetAllVersions(Guid id)
        {
            LastError = string.Empty;
            List<Aquarium> Versions = new List<Aquarium>();
            IDataReader reader = null;

            try
            {
                string Procedure = "AquariumGetAllVersionById";
                reader = this.Get(Procedure, id, "@Id");
                Versions = Fill(reader);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AquariumDA.GetAllVersions( {0} ).", ex.ToString());
                return Versions;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return Versions;
        }

        /// <summary>
        /// Reads the first column of the first row returned by AquariumExists as a boolean; no row,
        /// a closed reader or any exception all give false.
        /// </summary>
        public bool Exists(string fieldName, string fieldValue)
        {
            LastError = string.Empty;
            bool val = false;
            IDataReader reader = null;

            try
            {
                string Procedure = "AquariumExists";
                reader = Exists(Procedure, fieldName, fieldValue);

                // The base helper may report trouble through LastError instead of throwing;
                // wrapping and throwing here sends that case into the catch so it returns false
                // with the full message.
                if (!string.IsNullOrWhiteSpace(LastError))
                {
                    LastError = string.Format("Error calling AquariumDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, LastError);
                    throw new Exception(LastError);
                }

                // A reader that comes back already closed leaves val at false without any attempt
                // to read.
                if (!reader.IsClosed)
                {
                    if (reader.Read())
                    {
                        // Convert.ToBoolean accepts a SQL bit or a numeric result, so 1 gives true
                        // and 0 gives false; a NULL value throws and ends in the catch, which also
                        // yields false.
                        val = Convert.ToBoolean(reader[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AquariumDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, ex.ToString());
                // The result is false for both "not found" and "failed"; only LastError tells the
                // two apart.
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return val;
        }

        /// <summary>
        /// Inserts or updates through AquariumSave inside a transaction, then copies the Identity,
        /// NewVersion and NewVersionId output values back into the passed object; returns false
        /// with LastError set on failure.
        /// </summary>
        public bool Save(Aquarium aquarium)
        {
            LastError = string.Empty;

            // BeginTransaction needs Connection to be open already, so the base class or caller
            // has to open it before Save is called.
            using (SqlTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    using (SqlCommand command = new SqlCommand("AquariumSave", Connection))
                    {
                        command.Transaction = transaction;
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", aquarium.Id);
                        command.Parameters.AddWithValue("@Name", aquarium.Name);
                        // UTC values are formatted as they are, e.g. 2:05:09.120 pm UTC becomes
                        // "14:05:09.120" in the time part, with millisecond precision.
                        if (aquarium.CreatedDate.Kind == DateTimeKind.Utc)
                        {
                            command.Parameters.AddWithValue("@CreatedDate", aquarium.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        else
                        {
                            // Local and Unspecified values are both treated as local time and
                            // converted to UTC first, so in a UTC+2 zone a local 10:30 is sent as
                            // 08:30:00.000.
                            command.Parameters.AddWithValue("@CreatedDate", TimeZoneInfo.ConvertTimeToUtc(aquarium.CreatedDate, TimeZoneInfo.Local).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        command.Parameters.AddWithValue("@CreatedBy", aquarium.CreatedBy);
                        if (aquarium.UpdatedDate.Kind == DateTimeKind.Utc)
                        {
                            command.Parameters.AddWithValue("@UpdatedDate", aquarium.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        else
                        {
                            command.Parameters.AddWithValue("@UpdatedDate", TimeZoneInfo.ConvertTimeToUtc(aquarium.UpdatedDate, TimeZoneInfo.Local).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        command.Parameters.AddWithValue("@UpdatedBy", aquarium.UpdatedBy);
                        command.Parameters.AddWithValue("@AddressLine1", aquarium.AddressLine1);
                        command.Parameters.AddWithValue("@AddressLine2", aquarium.AddressLine2);
                        command.Parameters.AddWithValue("@City", aquarium.City);
                        command.Parameters.AddWithValue("@State", aquarium.State);
                        command.Parameters.AddWithValue("@Zip", aquarium.Zip);
                        command.Parameters.AddWithValue("@PhoneNumber", aquarium.PhoneNumber);
                        command.Parameters.AddWithValue("@Version", aquarium.Version);
                        command.Parameters.AddWithValue("@VersionId", aquarium.VersionId);
                        // The three output parameters carry back the row id, the new version
                        // number and the new version id assigned by the procedure.
                        SqlParameter returnIdParameter = new SqlParameter("@Identity", SqlDbType.UniqueIdentifier)
                        {
                            Direction = ParameterDirection.Output
                        };

                        command.Parameters.Add(returnIdParameter);

                        SqlParameter retNewVersion = new SqlParameter("@NewVersion", SqlDbType.Int)
                        {
                            Direction = ParameterDirection.Output
                        };
                        command.Parameters.Add(retNewVersion);

                        SqlParameter retNewVersionId = new SqlParameter("@NewVersionId", SqlDbType.UniqueIdentifier)
                        {
                            Direction = ParameterDirection.Output
                        };
                        command.Parameters.Add(retNewVersionId);
                        // The outputs are read only after ExecuteNonQuery has returned, since
                        // their values are filled in when the command completes.
                        command.ExecuteNonQuery();
                        // The model is updated one field at a time, so if a later cast throws, the
                        // fields copied earlier have already changed even though the transaction
                        // is rolled back.
                        aquarium.Id = (Guid)command.Parameters["@Identity"].Value;
                        aquarium.Version = Convert.ToInt32(command.Parameters["@NewVersion"].Value);
                        aquarium.VersionId = (Guid)command.Parameters["@NewVersionId"].Value;
                        // Commit comes after the write-back, so a failed cast of an output value
                        // still rolls the save back.
                        transaction.Commit();
                        command.Dispose();
                    }
                }
                catch (SqlException sqlEx)
                {
                    transaction.Rollback();
                    transaction.Dispose();
                    // Concatenating a null InnerException adds nothing, so the message stands
                    // alone when there is no inner error.
                    LastError = sqlEx.Message + sqlEx.InnerException;
                    return false;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    transaction.Dispose();
                    LastError = ex.Message + ex.InnerException;
                    return false;
                }
                transaction.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Deletes through AquariumDeleteById in a transaction; unlike Save it reports failure by
        /// throwing, and it leaves LastError untouched.
        /// </summary>
        public bool Delete(Guid Id)
        {
            using (SqlTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    using (SqlCommand command = new SqlCommand("AquariumDeleteById", Connection))
                    {
                        command.Transaction = transaction;
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", Id);
                        command.ExecuteNonQuery();
                        transaction.Commit();
                        command.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    transaction.Dispose();
                    // Only the exception's Message is kept in the new exception; the original
                    // stack trace is not attached.
                    throw new Exception("Aquarium delete method failed!" + ex.Message);
                }
                transaction.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Runs any named stored procedure inside a transaction and maps its result rows with Fill;
        /// failures are rethrown rather than swallowed.
        /// </summary>
        public List<Aquarium> ExecuteCustomStoredProcedure(string storedProcedureName, Dictionary<string, object> parameters)
        {
            LastError = string.Empty;
            List<Aquarium> Aquariums = new List<Aquarium>();

            IDataReader reader = null;

            try
            {
                using (SqlTransaction transaction = Connection.BeginTransaction())
                {
                    try
                    {
                        using (SqlCommand command = new SqlCommand(storedProcedureName, Connection))
                        {
                            command.Transaction = transaction;
                            command.CommandType = CommandType.StoredProcedure;

                            // Dictionary keys are used verbatim as parameter names, so they must
                            // be spelled as the procedure declares them.
                            foreach (KeyValuePair<string, object> parm in parameters)
                            {
                                command.Parameters.AddWithValue(parm.Key, parm.Value);
                            }

                            reader = command.ExecuteReader();

                            // Fill drains and closes the reader, so no open reader remains on the
                            // connection when Commit runs.
                            Aquariums = Fill(reader);

                        }
                    }
                    catch (Exception ex)
                    {
                        // The inner handler records the error and throws a wrapper; leaving the
                        // using block disposes the uncommitted transaction.
                        LastError = "Exception calling AquariumDA.ExecuteCustomStoredProcedure: " + ex.Message;
                        if (ex.InnerException != null)
                            LastError = LastError + " Inner Exception: " + ex.InnerException.Message;
                        throw new Exception(string.Format("ExecuteCustomStoredProcedure method failed - {0}.", LastError));
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // The outer handler rewrites LastError from the wrapper thrown above, so the final
                // text nests the first message inside a second prefix, and the wrapper is kept as
                // the inner exception.
                LastError = "Exception calling AquariumDA.ExecuteCustomStoredProcedure: " + ex.Message;
                if (ex.InnerException != null)
                    LastError = LastError + " Inner Exception: " + ex.InnerException.Message;
                throw new Exception(LastError, ex);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }

            return Aquariums;
        }

        /// <summary>
        /// Turns every row of the reader into an Aquarium by collecting recognised column values
        /// under property names and passing that dictionary to PrivateFill; it always closes the
        /// reader when done.
        /// </summary>
        private List<Aquarium> Fill(IDataReader dr)
        {
            List<Aquarium> Aquariums = new List<Aquarium>();
            string fieldName = String.Empty;
            try
            {
                // A reader that is already closed yields an empty list instead of an exception.
                while (!dr.IsClosed && dr.Read())
                {
                    Dictionary<string, object> htFields = new Dictionary<string, object>();
                    Aquarium aquarium = new Aquarium();
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        // Lower-casing makes the switch match regardless of column case, e.g.
                        // "CreatedDate" and "CREATEDDATE" both hit "createddate"; unmatched
                        // columns fall through and are ignored.
                        fieldName = dr.GetName(i).ToLower();
                        int idx = dr.GetOrdinal(fieldName);
                        switch (fieldName)
                        {
                            case "id":
                                // A NULL Id maps to Guid.Empty rather than failing.
                                htFields.Add("Id", (!dr.IsDBNull(idx) ? dr.GetGuid(idx) : Guid.Empty));
                                break;
                            case "name":
                                // ToString on a DBNull gives an empty string, so NULL text columns
                                // arrive as "" rather than null.
                                htFields.Add("Name", dr["Name"].ToString());
                                break;
                            case "createddate":
                                var createdDate = Convert.ToDateTime(dr["CreatedDate"]);
                                // Any value whose Kind is not Local, including the Unspecified
                                // values a database read gives, is treated as UTC; a stored 08:30
                                // in a UTC+2 zone becomes 10:30.
                                if (createdDate.Kind != DateTimeKind.Local)
                                {
                                    createdDate = TimeZoneInfo.ConvertTimeFromUtc(createdDate, TimeZoneInfo.Local);
                                }
                                htFields.Add("CreatedDate", createdDate);
                                break;
                            case "createdby":
                                htFields.Add("CreatedBy", dr["CreatedBy"].ToString());
                                break;
                            case "updateddate":
                                var updatedDate = Convert.ToDateTime(dr["UpdatedDate"]);
                                if (updatedDate.Kind != DateTimeKind.Local)
                                {
                                    updatedDate = TimeZoneInfo.ConvertTimeFromUtc(updatedDate, TimeZoneInfo.Local);
                                }
                                htFields.Add("UpdatedDate", updatedDate);
                                break;
                            case "updatedby":
                                htFields.Add("UpdatedBy", dr["UpdatedBy"].ToString());
                                break;
                            case "addressline1":
                                htFields.Add("AddressLine1", dr["AddressLine1"].ToString());
                                break;
                            case "addressline2":
                                htFields.Add("AddressLine2", dr["AddressLine2"].ToString());
                                break;
                            case "city":
                                htFields.Add("City", dr["City"].ToString());
                                break;
                            case "state":
                                htFields.Add("State", dr["State"].ToString());
                                break;
                            case "zip":
                                htFields.Add("Zip", dr["Zip"].ToString());
                                break;
                            case "phonenumber":
                                htFields.Add("PhoneNumber", dr["PhoneNumber"].ToString());
                                break;
                            case "version":
                                // Convert.ToInt32 throws on a NULL Version, which makes the whole
                                // Fill fail through the catch below.
                                htFields.Add("Version", Convert.ToInt32(dr["Version"]));
                                break;
                            case "versionid":
                                htFields.Add("VersionId", (!dr.IsDBNull(idx) ? dr.GetGuid(idx) : Guid.Empty));
                                break;
                        }
                    }

                    // Only the columns actually present in the row become dictionary entries, so
                    // PrivateFill receives just those keys.
                    aquarium.PrivateFill(htFields);

                    Aquariums.Add(aquarium);
                }
            }
            catch (Exception ex)
            {
                // fieldName still holds the column being read when the error occurred, so the
                // message points at the failing column; any existing LastError text is appended
                // after it.
                LastError = "Message: " + fieldName + " - " + ex.Message + "Inner Exception: " + ex.InnerException?.ToString() + LastError;
                throw new Exception(string.Format("Fill failed for AquariumDataAccess! Error {0}", LastError));
            }
            finally
            {
                // Closing here, even after an exception, means every caller gets back a closed
                // reader.
                dr.Close();
                dr.Dispose();
            }

            return Aquariums;
        }

    }
}
