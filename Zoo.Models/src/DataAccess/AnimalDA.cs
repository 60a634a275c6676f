/*
 * Reads and writes Animal records through stored procedures on the base class's connection, and
 * turns every result set into Animal objects through one shared Fill step. The read methods clear
 * LastError, get a data reader, and fill a list from it. On failure they record the error in
 * LastError and return an empty list, a blank Animal or false instead of throwing. Save, Delete
 * and the custom procedure call each run inside a transaction on Connection. Save copies the
 * procedure's new identity and version values back onto the animal, while Delete and the custom
 * call throw on failure. Dates are sent as UTC text and come back converted to local time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Zoo.Models.DataAccess
{
    public class AnimalDA : DataAccessBase
    {
        #region Constructor
        public AnimalDA(string ConnectionString) : base(ConnectionString)
        {
        }
        #endregion

        #region Methods
        public List<Animal> GetAll()
        {
            LastError = string.Empty;
            List<Animal> AnimalList = new List<Animal>();
            IDataReader dr = null;

            try
            {
                string sp = "AnimalGetAll";
                dr = base.Get(sp, Guid.Empty, "@Id");
                AnimalList = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AnimalDA.GetAll(). {0}", ex.ToString());
                return AnimalList;
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
            }

            return AnimalList;
        }

        /// <summary>
        /// Only the first row is kept; when no row comes back or the call fails, the caller gets a
        /// new, unfilled Animal and must check LastError to tell the two cases apart.
        /// </summary>
        public Animal Get(Guid id)
        {
            LastError = string.Empty;
            Animal Animal = new Animal();
            IDataReader dr = null;

            try
            {
                string sp = "AnimalGetById";
                dr = base.Get(sp, id, "@Id");
                List<Animal> AnimalList = Fill(dr);
                if (AnimalList.Count > 0) Animal = AnimalList[0];
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AnimalDA.Get( {0} ). {1}", id, ex.ToString());
                return Animal;
            }



            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
            }

            return Animal;
        }

        /// <summary>
        /// Rows come from AnimalGetByField through the same base Exists call that the Exists method
        /// uses, so any number of matching Animals can be returned here.
        /// </summary>
        public List<Animal> Get(string fieldName, string fieldValue)
        {
            LastError = string.Empty;
            List<Animal> AnimalList = new List<Animal>();
            IDataReader dr = null;

            try
            {
                string sp = "AnimalGetByField";
                dr = base.Exists(sp, fieldName, fieldValue);
                AnimalList = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AnimalDA.GetByField( {0}, {1} ). {2}", fieldName, fieldValue, ex.ToString());
                return AnimalList;
            }



            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
            }

            return AnimalList;
        }

        /// <summary>
        /// The SQL text goes to the base Query call as given; Fill maps whichever known columns its
        /// result carries and skips the rest.
        /// </summary>
        public List<Animal> QueryAll(string SQL)
        {

            LastError = string.Empty;
            List<Animal> AnimalList = new List<Animal>();
            IDataReader dr = null;
            try

            {

                dr = base.Query(SQL);
                AnimalList = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AnimalDA.QueryAll( {0} ). {1}", SQL, ex.ToString());
                return AnimalList;
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
            }

            return AnimalList;
        }

        /// <summary>
        /// Every row AnimalGetAllVersionById returns for the id is filled as a separate Animal,
        /// with the same error handling as GetAll.
        /// </summary>
        public List<Animal> GetAllVersions(Guid id)
        {
            LastError = string.Empty;
            List<Animal> AnimalList = new List<Animal>();
            IDataReader dr = null;

            try
            {
                string sp = "AnimalGetAllVersionById";
                dr = base.Get(sp, id, "@Id");
                AnimalList = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AnimalDA.GetAllVersions( {0} ).", ex.ToString());
                return AnimalList;
            }



            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
            }

            return AnimalList;
        }

        public List<Animal> GetByParentId(Guid ParentId, string ParentType)
        {
            LastError = string.Empty;
            List<Animal> AnimalList = new List<Animal>();
            IDataReader dr = null;

            try
            {
                // A missing parent id throws inside this try, so the catch below wraps the message
                // into LastError and an empty list is returned.
                if (ParentId == Guid.Empty)
                {
                    LastError = "AnimalDA.GetByParentId Failed:: ParentId parameter was not supplied.";
                    throw new ArgumentException(this.LastError);
                }

                // The procedure name is built from ParentType, so a ParentType of Enclosure calls
                // EnclosureByParentId with the id as @ParentId.
                string sp = string.Format("{0}ByParentId", ParentType);
                dr = base.Get(sp, ParentId, "@ParentId");
                AnimalList = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AnimalDA.GetByParentId( {0}, {1} ). {2}", ParentId, ParentType, ex.ToString());
                return AnimalList;
            }



            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
            }

            return AnimalList;
        }

        public bool Exists(string fieldName, string fieldValue)
        {
            LastError = string.Empty;
            bool recExists = false;
            IDataReader dr = null;

            try
            {
                string sp = "AnimalExists";
                dr = base.Exists(sp, fieldName, fieldValue);

                // A non-empty LastError after the base call is treated as failure and sent to the
                // catch below, so both kinds of failure end the same way.
                if (!string.IsNullOrWhiteSpace(LastError))
                {
                    LastError = string.Format("Error calling AnimalDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, LastError);
                    throw new Exception(LastError);
                }

                // Only the first column of the first row counts, converted to bool; when no row
                // comes back the result stays false.
                if (!dr.IsClosed)
                    if (dr.Read())
                        recExists = Convert.ToBoolean(dr[0]);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling AnimalDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, ex.ToString());
                // A failure also returns false, so callers need LastError to tell an error from a
                // missing record.
                return false;
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
            }
            return recExists;
        }

        /// <summary>
        /// Returns true only after the transaction commits, and at that point the animal's Id,
        /// Version and VersionId hold the procedure's output values.
        /// </summary>
        public bool Save(Animal animal)
        {
            LastError = string.Empty;


            // BeginTransaction needs Connection to be open already, and SqlClient rejects any
            // command on this connection that does not carry the pending transaction.
            using (SqlTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    using (SqlCommand command = new SqlCommand("AnimalSave", Connection))
                    {
                        command.Transaction = transaction;
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", animal.Id);
                        command.Parameters.AddWithValue("@Name", animal.Name);
                        // Dates marked UTC are sent unchanged; Local or Unspecified values are
                        // treated as local time and converted, so 14:30 local at UTC+2 goes out as
                        // 12:30. The text format stops at milliseconds, so any finer ticks are
                        // dropped.
                        if (animal.CreatedDate.Kind == DateTimeKind.Utc)
                        {
                            command.Parameters.AddWithValue("@CreatedDate", animal.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        else
                        {
                            command.Parameters.AddWithValue("@CreatedDate", TimeZoneInfo.ConvertTimeToUtc(animal.CreatedDate, TimeZoneInfo.Local).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        command.Parameters.AddWithValue("@CreatedBy", animal.CreatedBy);
                        if (animal.UpdatedDate.Kind == DateTimeKind.Utc)
                        {
                            command.Parameters.AddWithValue("@UpdatedDate", animal.UpdatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        else
                        {
                            command.Parameters.AddWithValue("@UpdatedDate", TimeZoneInfo.ConvertTimeToUtc(animal.UpdatedDate, TimeZoneInfo.Local).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                        }
                        command.Parameters.AddWithValue("@UpdatedBy", animal.UpdatedBy);
                        command.Parameters.AddWithValue("@Legs", animal.Legs);
                        command.Parameters.AddWithValue("@ModelType", animal.ModelType);
                        command.Parameters.AddWithValue("@Version", animal.Version);
                        command.Parameters.AddWithValue("@VersionId", animal.VersionId);

                        // The procedure fills these three output parameters, and they are read
                        // back only after ExecuteNonQuery returns.
                        SqlParameter identity = new SqlParameter("@Identity", SqlDbType.UniqueIdentifier);
                        identity.Direction = ParameterDirection.Output;
                        command.Parameters.Add(identity);

                       SqlParameter newVersion = new SqlParameter("@NewVersion", SqlDbType.Int);
                        newVersion.Direction = ParameterDirection.Output;
                        command.Parameters.Add(newVersion);

                        SqlParameter newVersionId = new SqlParameter("@NewVersionId", SqlDbType.UniqueIdentifier);
                        newVersionId.Direction = ParameterDirection.Output;
                        command.Parameters.Add(newVersionId);

                        command.ExecuteNonQuery();

                        animal.Id = (Guid)command.Parameters["@Identity"].Value;
                        // A DBNull in @Identity or @NewVersionId makes its Guid cast throw, which
                        // lands in a catch below and rolls the save back.
                        animal.Version = Convert.ToInt32(command.Parameters["@NewVersion"].Value);
                        animal.VersionId = (Guid)command.Parameters["@NewVersionId"].Value;
                        // Commit is the last step inside the try, so any earlier failure reaches a
                        // rollback instead.
                        transaction.Commit();
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Both catch blocks do the same thing: roll back, store the message plus any
                    // inner exception in LastError, and return false without throwing.
                    transaction.Rollback();
                    transaction.Dispose();
                    LastError = ex.Message + ex.InnerException?.ToString();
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
        /// Returns true on success; on failure it rolls back and throws a new exception whose
        /// message carries the original message, so callers must catch rather than test the result.
        /// </summary>
        public bool Delete(Guid Id)
        {

            using (SqlTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    using (SqlCommand command = new SqlCommand("AnimalDeleteById", Connection))
                    {
                        command.Transaction = transaction;
                        command.CommandType = CommandType.StoredProcedure;
                        command.Parameters.AddWithValue("@Id", Id);
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    transaction.Dispose();
                    throw new Exception("Animal delete method failed!" + ex.Message);
                }
                transaction.Dispose();
            }
            return true;
        }
		
        /// <summary>
        /// Each dictionary entry becomes a parameter named by its key, and the rows returned are
        /// filled into Animals before the transaction commits.
        /// </summary>
        public List<Animal> ExecuteCustomStoredProcedure(string storedProcedureName, Dictionary<string, object> parameters)
        {
            LastError = string.Empty;
            List<Animal> AnimalList = new List<Animal>();
            IDataReader dr = null;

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

                            // A null dictionary fails here. Like any failure in this method it is
                            // wrapped twice: the inner catch throws with LastError, then the outer
                            // catch adds its prefix again and keeps the inner exception.
                            foreach (KeyValuePair<string, object> entry in parameters)
                            {
                                command.Parameters.AddWithValue(entry.Key, entry.Value);
                            }

                            dr = command.ExecuteReader();
                            AnimalList = Fill(dr);
                        }
                    }
                    catch (Exception ex)
                    {
                        LastError = "Exception calling AnimalDA.ExecuteCustomStoredProcedure: " + ex.Message;
                        if (ex.InnerException != null)
                            LastError = LastError + " Inner Exception: " + ex.InnerException.Message;
                        throw new Exception(string.Format("ExecuteCustomStoredProcedure method failed - {0}.", this.LastError));
                    }

                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                LastError = "Exception calling AnimalDA.ExecuteCustomStoredProcedure: " + ex.Message;
                if (ex.InnerException != null)
                    LastError = LastError + " Inner Exception: " + ex.InnerException.Message;
                // Unlike the other read methods, this one throws, and LastError is also left set
                // for callers that catch.
                throw new Exception(LastError, ex);
            }
            finally
            {
                if (dr != null) { dr.Close(); dr.Dispose(); }
            }

            return AnimalList;
        }

        #endregion

        #region Activators

        /// <summary>
        /// Reads every remaining row, then closes and disposes the reader itself whatever happens.
        /// Column names are lower-cased and matched against a fixed set; unknown columns are
        /// skipped, and a missing column leaves its key out of the dictionary handed to
        /// PrivateFill.
        /// </summary>
        private List<Animal> Fill(IDataReader dr)
        {
            List<Animal> AnimalList = new List<Animal>();
            string fieldName = string.Empty;
            try
            { 
                // A reader that is already closed yields an empty list instead of an error.
                while (!dr.IsClosed && dr.Read())
                {
                    Dictionary<string, object> fields = new Dictionary<string, object>();
                    Animal animal = new Animal();

                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        fieldName = dr.GetName(i).ToLower();
						
						// GetOrdinal receives the lower-cased name, so it has to find the column
						// regardless of case; only the id and versionid cases use this index.
						int fieldIndex = dr.GetOrdinal(fieldName);
						
						// fields.Add throws on a duplicate key, so two columns whose names match
						// in any casing abort the whole fill.
						switch (fieldName)
                        {
                            case "id":

                                // A NULL id becomes Guid.Empty instead of throwing.
                                fields.Add("Id", !dr.IsDBNull(fieldIndex) ? dr.GetGuid(fieldIndex) : Guid.Empty);
                                break;
                            case "name":

                                fields.Add("Name", dr["Name"].ToString());
                                break;
                            case "createddate":
                                // A stored date whose Kind is not Local is taken as UTC and
                                // shifted to local time, the reverse of Save, so 12:30 stored
                                // reads back as 14:30 at UTC+2. A NULL value makes
                                // Convert.ToDateTime throw.
                                DateTime _CreatedDate = Convert.ToDateTime(dr["CreatedDate"]);
                                if (_CreatedDate.Kind != DateTimeKind.Local)
                                {
                                    _CreatedDate = TimeZoneInfo.ConvertTimeFromUtc(_CreatedDate, TimeZoneInfo.Local);
                                }
                                fields.Add("CreatedDate", _CreatedDate);
                                break;
                            case "createdby":

                                fields.Add("CreatedBy", dr["CreatedBy"].ToString());
                                break;
                            case "updateddate":
                                DateTime _UpdatedDate = Convert.ToDateTime(dr["UpdatedDate"]);
                                if (_UpdatedDate.Kind != DateTimeKind.Local)
                                {
                                    _UpdatedDate = TimeZoneInfo.ConvertTimeFromUtc(_UpdatedDate, TimeZoneInfo.Local);
                                }
                                fields.Add("UpdatedDate", _UpdatedDate);
                                break;
                            case "updatedby":

                                fields.Add("UpdatedBy", dr["UpdatedBy"].ToString());
                                break;
                            case "legs":

                                // A NULL value for Legs or Version throws, because Convert.ToInt32
                                // rejects DBNull.
                                fields.Add("Legs", Convert.ToInt32(dr["Legs"]));
                                break;
                            case "modeltype":

                                fields.Add("ModelType", dr["ModelType"].ToString());
                                break;
                            case "version":

                                fields.Add("Version", Convert.ToInt32(dr["Version"]));
                                break;
                            case "versionid":

                                fields.Add("VersionId", !dr.IsDBNull(fieldIndex) ? dr.GetGuid(fieldIndex) : Guid.Empty);
                                break;
                        }
                    }

                    animal.PrivateFill(fields);
                    AnimalList.Add(animal);
                }
            }
            catch (Exception ex)
            {
                // The failing column name and any earlier LastError are folded into the message,
                // and the new exception replaces the original without keeping it as inner.
                LastError = "Message: " + fieldName + " - " + ex.Message + "Inner Exception: " + ex.InnerException?.ToString() + LastError;
                throw new Exception(string.Format("Fill failed for AnimalDataAccess! Error {0}", LastError));
            }
            finally
            {
                dr.Close();
                dr.Dispose();
            }

            return AnimalList;
        }

        #endregion
    }
}
