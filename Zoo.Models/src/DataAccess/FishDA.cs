using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Zoo.Models.DataAccess
{
    public class FishDA : DataAccessBase
    {
        public FishDA(string ConnectionString) : base(ConnectionString)
        {

        }


        #region Public Methods

        /// <summary>
        /// This method returns a list of all records in the database
        /// </summary>
        /// <returns>List<Fish></returns>
        public List<Fish> GetAll()
        {
            LastError = string.Empty;
            List<Fish> Fish = new List<Fish>();
            IDataReader dr = null;

            try
            {
                string StoredProcedureName = "FishGetAll";
                dr = Get(StoredProcedureName, Guid.Empty, "@Id");
                Fish = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling FishDA.GetAll(). {0}", ex.ToString());
                return Fish;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return Fish;
        }

        /// <summary>
        /// This method returns a record from the database where the Primary Key matches the argument supplied.
        /// </summary>
        /// <param name="id">Id = Guid</param>
        /// <returns>Fish</returns>
        public Fish Get(Guid id)
        {
            LastError = string.Empty;
            Fish fish = new Fish();
            IDataReader dr = null;

            try
            {
                string StoredProcedureName = "FishGetById";
                dr = Get(StoredProcedureName, id, "Id");
                List<Fish> Fish = Fill(dr);
                if (Fish.Count > 0) fish = Fish[0];
            }
            catch (Exception e)
            {
                LastError = string.Format("Error calling FishDA.Get( {0} ). {1}", id, e.ToString());
                return fish;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return fish;
        }

        /// <summary>
        /// This method retrieves a list of the records found by performing a search on the database field specified, with the corresponding field value passed in, case insensitive
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <returns>List<Fish></returns>
        public List<Fish> Get(string fieldName, string fieldValue)
        {
            LastError = string.Empty;
            List<Fish> Fish = new List<Fish>();
            IDataReader dr = null;

            try
            {
                string storedProcedureName = "FishGetByField";
                dr = Exists(storedProcedureName, fieldName, fieldValue);
                Fish = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling FishDA.GetByField( {0}, {1} ). {2}", fieldName, fieldValue, ex.ToString());
                return Fish;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return Fish;
        }

        /// <summary>
        /// This method returns a list of query results
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns>List<Fish></returns>
        public List<Fish> QueryAll(string SQL)
        {
            LastError = string.Empty;
            List<Fish> Fish = new List<Fish>();
            IDataReader dr = null;

            try
            {
                dr = Query(SQL);
                Fish = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling FishDA.QueryAll( {0} ). {1}", SQL, ex.ToString());
                return Fish;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return Fish;
        }

        /// <summary>
        /// This method returns all versions of the record from the database where the Primary Key matches the argument supplied.
        /// </summary>
        /// <param name="id">Id = Guid</param>
        /// <returns>List<Fish></returns>
        public List<Fish> GetAllVersions(Guid id)
        {
            LastError = string.Empty;
            List<Fish> Fish = new List<Fish>();
            IDataReader dr = null;

            try
            {
                string StoredProcedureName = "FishGetAllVersionById";
                dr = Get(StoredProcedureName, id, "@Id");
                Fish = Fill(dr);
            }
            catch (Exception e)
            {
                LastError = string.Format("Error calling FishDA.GetAllVersions( {0} ).", e.ToString());
                return Fish;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return Fish;
        }

        /// <summary>
        /// This method returns the records from the database whose parent id matches the argument supplied.
        /// </summary>
        /// <param name="ParentId">Id = Guid, ParentType = string</param>
        /// <returns>List<Fish></returns>
        public List<Fish> GetByParentId(Guid ParentId, string ParentType)
        {
            LastError = string.Empty;
            List<Fish> Fish = new List<Fish>();
            IDataReader dr = null;

            try
            {
                if (ParentId == Guid.Empty)
                {
                    LastError = "FishDA.GetByParentId Failed:: ParentId parameter was not supplied.";
                    throw new ArgumentException(LastError);
                }

                string StoredProcedureName = string.Format("{0}ByParentId", ParentType);
                dr = Get(StoredProcedureName, ParentId, "@ParentId");
                Fish = Fill(dr);
            }
            catch (Exception e)
            {
                LastError = string.Format("Error calling FishDA.GetByParentId( {0}, {1} ). {2}", ParentId, ParentType, e.ToString());
                return Fish;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return Fish;
        }

        /// <summary>
        /// This method checks for an existing record by field and value, case insensitive search.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <returns>bool</returns>
        public bool Exists(string fieldName, string fieldValue)
        {
            LastError = string.Empty;
            bool result = false;
            IDataReader dr = null;


            try
            {
                string storedProcedureName = "FishExists";
                dr = Exists(storedProcedureName, fieldName, fieldValue);

                if (!string.IsNullOrWhiteSpace(LastError))
                {
                    LastError = string.Format("Error calling FishDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, LastError);
                    throw new Exception(LastError);
                }

                if (!dr.IsClosed && dr.Read())
                {
                    result = Convert.ToBoolean(dr[0]);
                }
            }
            catch (Exception e)
            {
                LastError = string.Format("Error calling FishDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, e.ToString());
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
            return result;
        }


        /// <summary>
        /// This method updates the database with the Fish that we are passing in - 
        /// </summary>
        /// <param name="fish"></param>
        /// <returns></returns>
        public bool Save(Fish fish)
        {

            /* create the necessary objects for committing data to the database:
                           - SqlTransaction and SqlCommand
            */
            LastError = string.Empty;

            using (SqlTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    string StoredProcedureName = "FishSave";

                    using (SqlCommand sqlcommand = new SqlCommand(StoredProcedureName, Connection))
                    {
                        sqlcommand.Transaction = transaction;
                        sqlcommand.CommandType = CommandType.StoredProcedure;

                        sqlcommand.Parameters.AddWithValue("@AnimalId", fish.Id);
                        sqlcommand.Parameters.AddWithValue("@Fins", fish.Fins);
                        SqlParameter identity = new SqlParameter("@Identity", SqlDbType.UniqueIdentifier)
                        {
                            Direction = ParameterDirection.Output
                        };

                        sqlcommand.Parameters.Add(identity);
                        sqlcommand.ExecuteNonQuery();
                        transaction.Commit();
                        sqlcommand.Dispose();
                    }
                }
                catch (SqlException sqlexception)
                {
                    //if you get an instance where the transaction failed
                    //then we will rollback, and go ahead and dispose of 
                    //all the objects

                    transaction.Rollback();

                    transaction.Dispose();

                    //Grab our last error - preserving it for posterity. 

                    LastError = sqlexception.Message + sqlexception.InnerException?.ToString();

                    //and now we are going to return false. I'm aware that this isn't bombproof
                    //and in a perfect world, we would do something else

                    return false;
                }
                catch (Exception ex)
                {
                    //if you get an instance where the transaction failed
                    //then we will rollback, and go ahead and dispose of 
                    //all the objects

                    transaction.Rollback();

                    transaction.Dispose();

                    //Grab our last error - preserving it for posterity. 

                    LastError = ex.Message + ex.InnerException?.ToString();

                    //and now we are going to return false. I'm aware that this isn't bombproof
                    //and in a perfect world, we would do something else
                    return false;
                }
                transaction.Dispose();
            }
            return true;
        }


        public bool Delete(Guid Id)
        {


            //create the necessary objects necessary to delete
            //the row in SQL - SqlCommand and SqlTransaction
            using (SqlTransaction transaction = Connection.BeginTransaction())
            {

                try
                {
                    using (SqlCommand sqlcommand = new SqlCommand("FishDeleteById", Connection))
                    {
                        sqlcommand.Transaction = transaction;
                        sqlcommand.CommandType = CommandType.StoredProcedure;
                        sqlcommand.Parameters.AddWithValue("@Id", Id);

                        sqlcommand.ExecuteNonQuery();
                        transaction.Commit();
                        sqlcommand.Dispose();
                    }
                }
                catch (Exception ex)
                {

                    transaction.Rollback();
                    transaction.Dispose();
                    throw new Exception("Fish delete method failed!" + ex.Message); //will call calling method's try/catch and LastError
                }
                transaction.Dispose();
            }
            return true;
        }

        /// <summary>
        /// This method executes a custom stored procedure.  You need to know the stored procedure name and parameters.
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="parameters"></param>
        /// <returns>List<Fish></returns>
        public List<Fish> ExecuteCustomStoredProcedure(string storedProcedureName, Dictionary<string, object> parameters)
        {
            LastError = string.Empty;
            List<Fish> temp = new List<Fish>();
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

                            foreach (KeyValuePair<string, object> param in parameters)
                            {
                                command.Parameters.AddWithValue(param.Key, param.Value);
                            }
                            dr = command.ExecuteReader();
                            temp = Fill(dr);
                        }
                    }
                    catch (Exception ex)
                    {
                        //capture inner exceptions
                        // this will help with debugging the attempted query
                        LastError = "Exception calling FishDA.ExecuteCustomStoredProcedure: " + ex.Message;
                        if (ex.InnerException != null) LastError = LastError + " Inner Exception: " + ex.InnerException.Message;
                        throw new Exception(string.Format("ExecuteCustomStoredProcedure method failed - {0}.", LastError));
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                //capture inner exceptions
                // this will help with debugging the attempted query
                LastError = "Exception calling FishDA.ExecuteCustomStoredProcedure: " + ex.Message;
                if (ex.InnerException != null) LastError = LastError + " Inner Exception: " + ex.InnerException.Message;
                throw new Exception(LastError, ex); //will call calling method's try/catch and LastError
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return temp;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// This method fills a List<Fish> returning the records.
        /// </summary>
        /// <param name="dr"></param>
        /// <returns>List<Fish></returns>
        private List<Fish> Fill(IDataReader dr)
        {
            List<Fish> Fishs = new List<Fish>();
            string fieldName = string.Empty;
            try
            {
                while (!dr.IsClosed && dr.Read())
                {
                    Dictionary<string, object> resultSet = new Dictionary<string, object>();
                    Fish fish = new Fish();
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        fieldName = dr.GetName(i).ToLower();
                        int fieldIndex = dr.GetOrdinal(fieldName);
                        switch (fieldName)
                        {
                            case "id":
                                resultSet.Add("Id", (!dr.IsDBNull(fieldIndex) ? dr.GetGuid(fieldIndex) : Guid.Empty));
                                break;
                            case "name":
                                resultSet.Add("Name", dr["Name"].ToString());
                                break;
                            case "createddate":
                                DateTime createdDate = Convert.ToDateTime(dr["CreatedDate"]);
                                if (createdDate.Kind != DateTimeKind.Local)
                                {
                                    createdDate = TimeZoneInfo.ConvertTimeFromUtc(createdDate, TimeZoneInfo.Local);
                                }
                                resultSet.Add("CreatedDate", createdDate);
                                break;
                            case "createdby":
                                resultSet.Add("CreatedBy", dr["CreatedBy"].ToString());
                                break;
                            case "updateddate":
                                DateTime updatedDate = Convert.ToDateTime(dr["UpdatedDate"]);
                                if (updatedDate.Kind != DateTimeKind.Local)
                                {
                                    updatedDate = TimeZoneInfo.ConvertTimeFromUtc(updatedDate, TimeZoneInfo.Local);
                                }
                                resultSet.Add("UpdatedDate", updatedDate);
                                break;
                            case "updatedby":
                                resultSet.Add("UpdatedBy", dr["UpdatedBy"].ToString());
                                break;
                            case "legs":
                                resultSet.Add("Legs", Convert.ToInt32(dr["Legs"]));
                                break;
                            case "modeltype":
                                resultSet.Add("ModelType", dr["ModelType"].ToString());
                                break;
                            case "version":
                                resultSet.Add("Version", Convert.ToInt32(dr["Version"]));
                                break;
                            case "versionid":
                                resultSet.Add("VersionId", (!dr.IsDBNull(fieldIndex) ? dr.GetGuid(fieldIndex) : Guid.Empty));
                                break;
                            case "fins":
                                resultSet.Add("Fins", Convert.ToInt32(dr["Fins"]));
                                break;
                        }
                    }
                    fish.PrivateFill(resultSet);
                    Fishs.Add(fish);
                }
            }
            catch (Exception ex)
            {
                LastError = "Message: " + fieldName + " - " + ex.Message + "Inner Exception: " + ex.InnerException?.ToString() + LastError;
                throw new Exception(string.Format("Fill failed for FishDataAccess! Error {0}", LastError));
            }
            finally
            {
                dr.Close();
                dr.Dispose();
            }
            return Fishs;
        }

        #endregion
    }
}
