/*
 * Reads and writes Zoo records through stored procedures, on the connection that DataAccessBase
 * supplies. Each read method gets an IDataReader from a base helper or a command and hands it to
 * Fill. Fill turns each row into a Zoo and closes the reader, and the caller closes it again in
 * its own finally block. Most methods first clear the shared LastError and record any failure
 * there, returning an empty list, a new Zoo or false; Delete and ExecuteCustomStoredProcedure
 * throw instead. Save, Delete and ExecuteCustomStoredProcedure each run inside a transaction on
 * the shared Connection. Dates are written as UTC and read back as local time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Zoo.Models;

namespace Zoo.Models.DataAccess
{
    /// <summary>
    /// LastError and Connection come from DataAccessBase and are shared by every call on one
    /// instance, so a caller must read LastError before the next call clears it.
    /// </summary>
    public class ZooDA : DataAccessBase
    {
        public ZooDA(string ConnectionString) : base(ConnectionString) { }

        /// <summary>
        /// Retrieves all current versions of all Zoos
        /// </summary>
        public List<Models.Zoo> GetAll()
        {
            LastError = string.Empty; // must clear out this variable first to ensure a clean error every run
            List<Models.Zoo> items = new List<Models.Zoo> { };
            IDataReader dr = null;
            try
            {
                string sql = "ZooGetAll";
                // GetAll goes through the same base Get helper as Get(Guid), passing Guid.Empty as
                // the @Id value.
                dr = Get(sql, Guid.Empty, "@Id");
                // On any exception from Get or Fill, the catch leaves items as the empty list
                // created above, so an empty result alone does not tell "no rows" apart from
                // "failed"; LastError does.
                items = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling ZooDA.GetAll(). {0}", ex.ToString());
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            return items;
        }

        /// <summary>
        /// Retrieves a current version of a Zoo from a given identifier
        /// </summary>
        public Models.Zoo Get(Guid id)
        {
            LastError = string.Empty; // must clear out this variable first to ensure a clean error every run
            // The default is a new, unsaved Zoo, so a missing id or a failure both return an
            // object rather than null.
            Models.Zoo item = new Models.Zoo();
            IDataReader dr = null;
            try
            {
                string sql = "ZooGetById";
                dr = Get(sql, id, "@Id");
                List<Models.Zoo> items = Fill(dr);
                // Only the first row is used if the procedure returns several.
                if (items.Count > 0) item = items[0];
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling ZooDA.Get( {0} ). {1}", id, ex.ToString());
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            // Callers tell "not found" apart from "failed" only through LastError, which is empty
            // when no row matched.
            return item;
        }

        /// <summary>
        /// Retrieves a current version of a Zoo from a given value
        /// </summary>
        public List<Models.Zoo> Get(string fieldName, string fieldValue)
        {
            LastError = string.Empty; // must clear out this variable first to ensure a clean error every run
            List<Models.Zoo> items = new List<Models.Zoo> { };
            IDataReader dr = null;
            try
            {
                string sql = "ZooGetByField";
                // Uses the base Exists helper, the same one the Exists method below uses, but with
                // the ZooGetByField procedure, and reads its rows as Zoo records.
                dr = Exists(sql, fieldName, fieldValue);
                items = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling ZooDA.GetByField( {0}, {1} ). {2}", fieldName, fieldValue, ex.ToString());
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            return items;
        }

        public List<Models.Zoo> QueryAll(string SQL)
        {
            LastError = string.Empty; // must clear out this variable first to ensure a clean error every run
            List<Models.Zoo> items = new List<Models.Zoo> { };
            IDataReader dr = null;
            try
            {
                // The SQL text is passed to the base Query helper unchanged; the rows it returns
                // must carry Zoo column names for Fill to map them.
                dr = Query(SQL);
                items = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling ZooDA.QueryAll( {0} ). {1}", SQL, ex.ToString());
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            return items;
        }

        /// <summary>
        /// Retrieves all versions of a given Zoo given its latest identifier
        /// </summary>
        public List<Models.Zoo> GetAllVersions(Guid id)
        {
            LastError = string.Empty; // must clear out this variable first to ensure a clean error every run
            List<Models.Zoo> items = new List<Models.Zoo> { };
            IDataReader dr = null;
            try
            {
                string sql = "ZooGetAllVersionById";
                // The id passed here is the record's latest identifier, and every version row
                // returned is mapped by Fill.
                dr = Get(sql, id, "@Id");
                items = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling ZooDA.GetAllVersions( {0} ).", ex.ToString());
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            return items;
        }

        /// <summary>
        /// Checks for existence of a Zoo based on a fieldname and fieldvalue
        /// </summary>
        public bool Exists(string fieldName, string fieldValue)
        {
            LastError = string.Empty; // must clear out this variable first to ensure a clean error every run
            bool returnValue = false;
            IDataReader dr = null;
            try
            {
                string sql = "ZooExists";
                // The base Exists helper may leave a message in LastError, which was empty before
                // this call. A non-empty value is wrapped and thrown, and the catch below wraps it
                // a second time, so the stored message then holds the text of both wraps.
                dr = Exists(sql, fieldName, fieldValue);
                if (!string.IsNullOrWhiteSpace(LastError))
                {
                    LastError = string.Format("Error calling ZooDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, LastError);
                    throw new Exception(LastError);
                }

                // The first column of the first row is read as a boolean; with no rows,
                // returnValue stays false.
                if (!dr.IsClosed && dr.Read())
                {
                    returnValue = Convert.ToBoolean(dr[0]);
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling ZooDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, ex.ToString());
                // A failure returns false just like "not found", so LastError is the only way to
                // tell the two apart.
                return false;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Sends every Zoo field to ZooSave, then copies the output Id, Version and VersionId back
        /// into the passed object. Returns true on success; on any exception it rolls back, sets
        /// LastError and returns false.
        /// </summary>
        public bool Save(Models.Zoo zoo)
        {
            LastError = string.Empty; // must clear out this variable first to ensure a clean error every run
            // Connection must already be open for BeginTransaction to succeed; that call sits
            // outside the try, so if it fails the exception reaches the caller.
            using (SqlTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand("ZooSave", Connection))
                    {
                        cmd.Transaction = transaction;
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@Id", zoo.Id);
                        cmd.Parameters.AddWithValue("@Name", zoo.Name);

                        //Dates are saved as UTC values in the database
                        if (zoo.CreatedDate.Kind == DateTimeKind.Utc)
                        {
                            // A UTC value is sent as text in this layout, with no zone conversion.
                            cmd.Parameters.AddWithValue("@CreatedDate", zoo.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        else
                        {
                            // Local and Unspecified kinds are both treated as local time. In a
                            // UTC+2 zone, a local 14:30:00.000 is sent as 12:30:00.000.
                            cmd.Parameters.AddWithValue("@CreatedDate", TimeZoneInfo.ConvertTimeToUtc(zoo.CreatedDate, TimeZoneInfo.Local).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        cmd.Parameters.AddWithValue("@CreatedBy", zoo.CreatedBy);
                        //Dates are saved as UTC values in the database
                        if (zoo.UpdatedDate.Kind == DateTimeKind.Utc)
                        {
                            cmd.Parameters.AddWithValue("@UpdatedDate", zoo.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        else
                        {
                            cmd.Parameters.AddWithValue("@UpdatedDate", TimeZoneInfo.ConvertTimeToUtc(zoo.UpdatedDate, TimeZoneInfo.Local).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        cmd.Parameters.AddWithValue("@UpdatedBy", zoo.UpdatedBy);

                        // OnSiteAquarium must not be null, or reading Id throws and the catch
                        // rolls back. Guid.Empty marks "no aquarium" and is stored as NULL; Fill
                        // maps NULL back to a new Aquarium.
                        if (zoo.OnSiteAquarium.Id == Guid.Empty)
                            cmd.Parameters.Add("@OnSiteAquariumId", SqlDbType.UniqueIdentifier).Value = DBNull.Value;
                        else
                            cmd.Parameters.Add("@OnSiteAquariumId", SqlDbType.UniqueIdentifier).Value = zoo.OnSiteAquarium.Id;

                        cmd.Parameters.AddWithValue("@AddressLine1", zoo.AddressLine1);
                        cmd.Parameters.AddWithValue("@AddressLine2", zoo.AddressLine2);
                        cmd.Parameters.AddWithValue("@City", zoo.City);
                        cmd.Parameters.AddWithValue("@State", zoo.State);
                        cmd.Parameters.AddWithValue("@Zip", zoo.Zip);
                        cmd.Parameters.AddWithValue("@PhoneNumber", zoo.PhoneNumber);

                        cmd.Parameters.AddWithValue("@Version", zoo.Version);
                        cmd.Parameters.AddWithValue("@VersionId", zoo.VersionId);

                        // These three outputs are filled by ZooSave and read back right after
                        // ExecuteNonQuery.
                        SqlParameter identity = new SqlParameter("@Identity", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };
                        cmd.Parameters.Add(identity);

                        SqlParameter newVersion = new SqlParameter("@NewVersion", SqlDbType.Int) { Direction = ParameterDirection.Output };
                        cmd.Parameters.Add(newVersion);

                        SqlParameter newVersionId = new SqlParameter("@NewVersionId", SqlDbType.UniqueIdentifier) { Direction = ParameterDirection.Output };
                        cmd.Parameters.Add(newVersionId);

                        cmd.ExecuteNonQuery();
                        // The object is updated before Commit, so if Commit throws, the object
                        // keeps the new Id and version values even though Save returns false.
                        zoo.Id = (Guid)cmd.Parameters["@Identity"].Value;
                        zoo.Version = Convert.ToInt32(cmd.Parameters["@NewVersion"].Value);
                        zoo.VersionId = (Guid)cmd.Parameters["@NewVersionId"].Value;

                        transaction.Commit();

                        cmd.Dispose();
                    }
                }
                catch (SqlException sqlEx)
                {
                    // Only the message and the inner exception's text are stored; the outer stack
                    // trace is not.
                    transaction.Rollback();
                    transaction.Dispose();
                    LastError = sqlEx.Message + sqlEx.InnerException?.ToString();
                    return false;
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    transaction.Dispose();
                    LastError = ex.Message + ex.InnerException?.ToString();
                    return false;
                }

                transaction.Dispose();
            }

            return true;
        }

        /// <summary>
        /// Unlike the other methods, Delete does not touch LastError. It throws on failure, so it
        /// only ever returns true when it returns.
        /// </summary>
        public bool Delete(Guid Id)
        {
            using (SqlTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    using (SqlCommand cmd = new SqlCommand("ZooDeleteById", Connection))
                    {
                        cmd.Transaction = transaction;
                        cmd.CommandType = CommandType.StoredProcedure;

                        cmd.Parameters.AddWithValue("@Id", Id);

                        cmd.ExecuteNonQuery();

                        transaction.Commit();

                        cmd.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    transaction.Dispose();
                    // The original exception is not attached; only its message is added to the new
                    // one.
                    throw new Exception("Zoo delete method failed!" + ex.Message);
                }

                transaction.Dispose();
            }

            return true;
        }

        public List<Zoo> ExecuteCustomStoredProcedure(string storedProcedureName, Dictionary<string, object> parameters)
        {
            LastError = string.Empty; // must clear out this variable first to ensure a clean error every run
            List<Zoo> items = new List<Zoo> { };
            IDataReader dr = null;
            try
            {
                using (SqlTransaction transaction = Connection.BeginTransaction())
                {
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand(storedProcedureName, Connection))
                        {
                            cmd.Transaction = transaction;
                            cmd.CommandType = CommandType.StoredProcedure;
                            // A null parameters dictionary throws here; that exception is caught,
                            // wrapped and rethrown as described below.
                            foreach (var paramValuePair in parameters)
                            {
                                cmd.Parameters.AddWithValue(paramValuePair.Key, paramValuePair.Value);
                            }
                            dr = cmd.ExecuteReader();
                            // Fill closes the reader before Commit runs below.
                            items = Fill(dr);
                        }
                    }
                    catch (Exception ex)
                    {
                        LastError = "Exception calling ZooDA.ExecuteCustomStoredProcedure: " + ex.Message;
                        if (ex.InnerException != null)
                            LastError = LastError + " Inner Exception: " + ex.InnerException.Message;
                        // The wrapped exception falls into the outer catch, which wraps its
                        // message again. The transaction is disposed while this exception
                        // propagates, without an explicit Rollback.
                        throw new Exception(string.Format("ExecuteCustomStoredProcedure method failed - {0}.", LastError));
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                LastError = "Exception calling ZooDA.ExecuteCustomStoredProcedure: " + ex.Message;
                if (ex.InnerException != null)
                    LastError = LastError + " Inner Exception: " + ex.InnerException.Message;
                // The rethrown exception keeps the caught one as its inner exception, unlike the
                // inner catch.
                throw new Exception(LastError, ex);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }

            return items;
        }

        /// <summary>
        /// Maps every row of the reader to a Zoo. Each column whose lower-cased name matches a case
        /// below is stored in a dictionary under its property name; other columns are ignored. The
        /// dictionary is then passed to PrivateFill. The reader is always closed before the method
        /// returns or throws.
        /// </summary>
        private List<Models.Zoo> Fill(IDataReader dr)
        {
            List<Models.Zoo> items = new List<Models.Zoo>();
            string strFieldName = string.Empty;
            try
            {
                // The IsClosed check lets an already-closed reader yield an empty list instead of
                // throwing on Read.
                while (!dr.IsClosed && dr.Read())
                {
                    // A new dictionary per row keeps Add from throwing on a duplicate key from the
                    // previous row. Two columns with the same lower-cased name in one row would
                    // still throw here.
                    Dictionary<string, object> internalLoadDictionary = new Dictionary<string, object>();
                    Models.Zoo zoo = new Models.Zoo();
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        // Lower-casing makes the switch match column names in any case, so both
                        // "Name" and "NAME" reach the "name" case. strFieldName also keeps the
                        // current column name for the error message below.
                        strFieldName = dr.GetName(i).ToLower();
                        int ord = dr.GetOrdinal(strFieldName);
                        switch (strFieldName)
                        {
                            case "id":
                                // A NULL id becomes Guid.Empty instead of throwing from GetGuid.
                                internalLoadDictionary.Add("Id", !dr.IsDBNull(ord) ? dr.GetGuid(ord) : Guid.Empty);
                                break;
                            case "name":
                                internalLoadDictionary.Add("Name", dr["Name"].ToString());
                                break;
                            case "createddate":
                                //Dates are saved as UTC values in the database
                                DateTime dtCreatedDate = Convert.ToDateTime(dr["CreatedDate"]);
                                if (dtCreatedDate.Kind != DateTimeKind.Local) //if this is not a Local DateTime object (and therefore either Utc or Unspecified DateTime Kind)...we need to convert to Local
                                {
                                    // Unspecified values are treated as UTC. A stored 12:30 read
                                    // in a UTC+2 zone becomes 14:30 local, which undoes the
                                    // conversion made in Save.
                                    dtCreatedDate = TimeZoneInfo.ConvertTimeFromUtc(dtCreatedDate, TimeZoneInfo.Local);
                                }
                                internalLoadDictionary.Add("CreatedDate", dtCreatedDate);
                                break;
                            case "createdby":
                                internalLoadDictionary.Add("CreatedBy", dr["CreatedBy"].ToString());
                                break;
                            case "updateddate":
                                //Dates are saved as UTC values in the database
                                DateTime dtUpdatedDate = Convert.ToDateTime(dr["UpdatedDate"]);
                                if (dtUpdatedDate.Kind != DateTimeKind.Local) //if this is not a Local DateTime object (and therefore either Utc or Unspecified DateTime Kind)...we need to convert to Local
                                {
                                    dtUpdatedDate = TimeZoneInfo.ConvertTimeFromUtc(dtUpdatedDate, TimeZoneInfo.Local);
                                }
                                internalLoadDictionary.Add("UpdatedDate", dtUpdatedDate);
                                break;
                            case "updatedby":
                                internalLoadDictionary.Add("UpdatedBy", dr["UpdatedBy"].ToString());
                                break;

                            case "onsiteaquariumid":
                                // A NULL aquarium id becomes an Aquarium built with its default
                                // constructor. Otherwise only the Id is set on the new Aquarium;
                                // its other fields are not loaded here.
                                if (!dr.IsDBNull(dr.GetOrdinal("OnSiteAquariumid")))
                                {
                                    internalLoadDictionary.Add("OnSiteAquarium", new Aquarium { Id = dr.GetGuid(dr.GetOrdinal("OnSiteAquariumid")) });
                                }
                                else
                                {
                                    internalLoadDictionary.Add("OnSiteAquarium", new Aquarium());
                                }
                                break;

                            case "addressline1":
                                internalLoadDictionary.Add("AddressLine1", dr["AddressLine1"].ToString());
                                break;
                            case "addressline2":
                                internalLoadDictionary.Add("AddressLine2", dr["AddressLine2"].ToString());
                                break;
                            case "city":
                                internalLoadDictionary.Add("City", dr["City"].ToString());
                                break;
                            case "state":
                                internalLoadDictionary.Add("State", dr["State"].ToString());
                                break;
                            case "zip":
                                internalLoadDictionary.Add("Zip", dr["Zip"].ToString());
                                break;
                            case "phonenumber":
                                internalLoadDictionary.Add("PhoneNumber", dr["PhoneNumber"].ToString());
                                break;

                            case "version":
                                internalLoadDictionary.Add("Version", Convert.ToInt32(dr["Version"]));
                                break;
                            case "versionid":
                                // A NULL VersionId becomes Guid.Empty, as with Id.
                                internalLoadDictionary.Add("VersionId", !dr.IsDBNull(ord) ? dr.GetGuid(ord) : Guid.Empty);
                                break;
                        }
                    }
                    // Only the columns present in the row are in the dictionary, so what
                    // PrivateFill does with absent keys decides the Zoo's remaining values.
                    zoo.PrivateFill(internalLoadDictionary);
                    items.Add(zoo);
                }
            }
            catch (Exception ex)
            {
                // strFieldName names the column being read when the failure happened. The existing
                // LastError text is appended at the end, and the new exception carries only this
                // text, with no inner exception.
                LastError = "Message: " + strFieldName + " - " + ex.Message + "Inner Exception: " + ex.InnerException?.ToString() + LastError;
                throw new Exception(string.Format("Fill failed for ZooDataAccess! Error {0}", LastError));
            }
            finally
            {
                // This runs on success and on failure, so callers get a closed reader back either
                // way.
                dr.Close();
                dr.Dispose();
            }

            return items;
        }
    }
}
