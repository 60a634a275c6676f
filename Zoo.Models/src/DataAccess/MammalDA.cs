using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Zoo.Models.DataAccess
{
    public class MammalDA : DataAccessBase
    {
        public MammalDA(string ConnectionString) : base(ConnectionString)
        {

        }


        #region Public Methods

        /// <summary>
        /// This method returns a list of all records in the database
        /// </summary>
        /// <returns>List<Mammal></returns>
        public List<Mammal> GetAll()
        {
            LastError = string.Empty;
            List<Mammal> Mammal = new List<Mammal>();
            IDataReader dr = null;

            try
            {
                string StoredProcedureName = "MammalGetAll";
                dr = Get(StoredProcedureName, Guid.Empty, "@Id");
                Mammal = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling MammalDA.GetAll(). {0}", ex.ToString());
                return Mammal;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return Mammal;
        }

        /// <summary>
        /// This method returns a record from the database where the Primary Key matches the argument supplied.
        /// </summary>
        /// <param name="id">Id = Guid</param>
        /// <returns>Mammal</returns>
        public Mammal Get(Guid id)
        {
            LastError = string.Empty;
            Mammal mammal = new Mammal();
            IDataReader dr = null;

            try
            {
                string StoredProcedureName = "MammalGetById";
                dr = Get(StoredProcedureName, id, "Id");
                List<Mammal> Mammal = Fill(dr);
                if (Mammal.Count > 0) mammal = Mammal[0];
            }
            catch (Exception e)
            {
                LastError = string.Format("Error calling MammalDA.Get( {0} ). {1}", id, e.ToString());
                return mammal;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return mammal;
        }

        /// <summary>
        /// This method retrieves a list of the records found by performing a search on the database field specified, with the corresponding field value passed in, case insensitive
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="fieldValue"></param>
        /// <returns>List<Mammal></returns>
        public List<Mammal> Get(string fieldName, string fieldValue)
        {
            LastError = string.Empty;
            List<Mammal> Mammal = new List<Mammal>();
            IDataReader dr = null;

            try
            {
                string storedProcedureName = "MammalGetByField";
                dr = Exists(storedProcedureName, fieldName, fieldValue);
                Mammal = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling MammalDA.GetByField( {0}, {1} ). {2}", fieldName, fieldValue, ex.ToString());
                return Mammal;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return Mammal;
        }

        /// <summary>
        /// This method returns a list of query results
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns>List<Mammal></returns>
        public List<Mammal> QueryAll(string SQL)
        {
            LastError = string.Empty;
            List<Mammal> Mammal = new List<Mammal>();
            IDataReader dr = null;

            try
            {
                dr = Query(SQL);
                Mammal = Fill(dr);
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error calling MammalDA.QueryAll( {0} ). {1}", SQL, ex.ToString());
                return Mammal;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return Mammal;
        }

        /// <summary>
        /// This method returns all versions of the record from the database where the Primary Key matches the argument supplied.
        /// </summary>
        /// <param name="id">Id = Guid</param>
        /// <returns>List<Mammal></returns>
        public List<Mammal> GetAllVersions(Guid id)
        {
            LastError = string.Empty;
            List<Mammal> Mammal = new List<Mammal>();
            IDataReader dr = null;

            try
            {
                string StoredProcedureName = "MammalGetAllVersionById";
                dr = Get(StoredProcedureName, id, "@Id");
                Mammal = Fill(dr);
            }
            catch (Exception e)
            {
                LastError = string.Format("Error calling MammalDA.GetAllVersions( {0} ).", e.ToString());
                return Mammal;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                    dr.Dispose();
                }
            }
            return Mammal;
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
                string storedProcedureName = "MammalExists";
                dr = Exists(storedProcedureName, fieldName, fieldValue);

                if (!string.IsNullOrWhiteSpace(LastError))
                {
                    LastError = string.Format("Error calling MammalDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, LastError);
                    throw new Exception(LastError);
                }

                if (!dr.IsClosed && dr.Read())
                {
                    result = Convert.ToBoolean(dr[0]);
                }
            }
            catch (Exception e)
            {
                LastError = string.Format("Error calling MammalDA.Exists( {0}, {1} ). {2}", fieldName, fieldValue, e.ToString());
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
        /// This method updates the database with the Mammal that we are passing in - 
        /// </summary>
        /// <param name="mammal"></param>
        /// <returns></returns>
        public bool Save(Mammal mammal)
        {

            /* create the necessary objects for committing data to the database:
                           - SqlTransaction and SqlCommand
            */
            LastError = string.Empty;

            using (SqlTransaction transaction = Connection.BeginTransaction())
            {
                try
                {
                    string StoredProcedureName = "MammalSave";

                    using (SqlCommand sqlcommand = new SqlCommand(StoredProcedureName, Connection))
                    {
                        sqlcommand.Transaction = transaction;
                        sqlcommand.CommandType = CommandType.StoredProcedure;

                        sqlcommand.Parameters.AddWithValue("@AnimalId", mammal.Id);
                        sqlcommand.Parameters.AddWithValue("@Arms", mammal.Arms);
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
                    using (SqlCommand sqlcommand = new SqlCommand("MammalDeleteById", Connection))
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
                    throw new Exception("Mammal delete method failed!" + ex.Message); //will call calling method's try/catch and LastError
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
        /// <returns>List<Mammal></returns>
        public List<Mammal> ExecuteCustomStoredProcedure(string storedProcedureName, Dictionary<string, object> parameters)
        {
            LastError = string.Empty;
            List<Mammal> temp = new List<Mammal>();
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
                        LastError = "Exception calling MammalDA.ExecuteCustomStoredProcedure: " + ex.Message;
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
                LastError = "Exception calling MammalDA.ExecuteCustomStoredProcedure: " + ex.Message;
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
        /// This method fills a List<Mammal> returning the records.
        /// </summary>
        /// <param name="dr"></param>
        /// <returns>List<Mammal></returns>
        private List<Mammal> Fill(IDataReader dr)
        {
            List<Mammal> Mammals = new List<Mammal>();
            string fieldName = string.Empty;
            try
            {
                while (!dr.IsClosed && dr.Read())
                {
                    Dictionary<string, object> resultSet = new Dictionary<string, object>();
                    Mammal mammal = new Mammal();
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
                            case "arms":
                                resultSet.Add("Arms", Convert.ToInt32(dr["Arms"]));
                                break;
                        }
                    }
                    mammal.PrivateFill(resultSet);
                    Mammals.Add(mammal);
                }
            }
            catch (Exception ex)
            {
                LastError = "Message: " + fieldName + " - " + ex.Message + "Inner Exception: " + ex.InnerException?.ToString() + LastError;
                throw new Exception(string.Format("Fill failed for MammalDataAccess! Error {0}", LastError));
            }
            finally
            {
                dr.Close();
                dr.Dispose();
            }
            return Mammals;
        }

        #endregion
    }
}
