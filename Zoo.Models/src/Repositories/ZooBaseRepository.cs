using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zoo.Models.DataAccess;
using Zoo.Models.Interfaces;
using Zoo.Models.Logging;

namespace Zoo.Models.Repositories
{
    public class ZooBaseRepository : IRepository
    {
        private static TraceSwitch _ts = new TraceSwitch(typeof(ZooBaseRepository).Name, "ZooBase repository used to load data.");
        private string _lastError;
        /// <summary>
        /// Holds the last error that was encountered.
        /// </summary>
        /// <remarks>When an error is recorded here, the function that encountered the error will usually return null.  
        /// This member will provide more detail about why the error occured.</remarks>
        public string LastError
        {
            get { return _lastError; }
            set { if (_lastError != value) _lastError = value; }
        }


        private string _connectionString;
        public static string _defaultConnectionString;
        /// <summary>
        /// This is the default connection string to use.
        /// </summary>
        public static string DefaultConnectionString
        {
            get { return _defaultConnectionString; }
            set { if (_defaultConnectionString != value) _defaultConnectionString = value; }
        }
        /// <summary>
        /// This is the connection that will be used.
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set { if (_connectionString != value) _connectionString = value; }
        }

        /// <summary>
        /// Connection to use for all operations
        /// </summary>        
        private dynamic _connection;
        public dynamic Connection
        {
            get { return _connection; }
            set { if (_connection != value) _connection = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ZooBaseRepository()
        {
        }

        public bool StartConnection(object ExistingConnection)
        {
            this.Connection = ExistingConnection;

            bool ShouldClose = this.Connection == null;
            if (this.Connection == null)
            {
                try
                {
                    this.Connection = global::Zoo.Models.DataAccess.DataAccessBase.OpenConnection(this.ConnectionString);
                }
                catch (Exception ex)
                {
                    LastError = "Failed to open the connection." + ex.Message;
                }
            }
            return ShouldClose;
        }

        public void FinishConnection(bool ShouldClose)
        {
            if (!ShouldClose || this.Connection == null)
                return;

            global::Zoo.Models.DataAccess.DataAccessBase.CloseConnection(this.Connection);
            this.Connection = null;
        }

        

        /// <summary>
        /// Retrieves a single item by id
        /// </summary>
        public virtual ZooBase Get(Guid Id, bool GetChildren = true)
        {
            ZooModelsLogger.LogInfo(_ts, "Error: ZooBaseRepository::Get( Guid Id ) ) - Called on the base class");
            this.LastError = "Error: ZooBaseRepository::Get( Guid Id ) ) - Called on the base class";
            return new ZooBase();
        }
        /// <summary>
        /// Retrieves the items whose field matches a value
        /// </summary>
        public virtual List<ZooBase> Get(string FieldName, string FieldValue)
        {
            ZooModelsLogger.LogInfo(_ts, "Error: ZooBaseRepository::Get(Fieldname, FieldValue, GetChildren) ) - Called on the base class");
            this.LastError = "Error: ZooBaseRepository::Get(FieldName, FieldValue, GetChildren) ) - Called on the base class";
            return new List<ZooBase>();
        }
        /// <summary>
        /// Retrieves all items in the system that it is able to load.
        /// </summary>
        public virtual List<ZooBase> GetAll()
        {
            ZooModelsLogger.LogInfo(_ts, "Error: ZooBaseRepository::GetAll() ) - Called on the base class");
            this.LastError = "Error: ZooBaseRepository::GetAll() ) - Called on the base class";
            return new List<ZooBase>();
        }

        /// <summary>
        /// Retrieves all versions for a given objects id
        /// </summary>
        public virtual List<ZooBase> GetAllVersions(Guid id)
        {
            ZooModelsLogger.LogInfo(_ts, "Error: ZooBaseRepository::GetAllVersions( Guid Id ) ) - Called on the base class");
            this.LastError = "Error: ZooBaseRepository::GetAllVersions( Guid Id ) ) - Called on the base class";
            return new List<ZooBase>();
        }

        /// <summary>
        /// load the children based upon a ZooBase object.
        /// </summary>
        /// <param name="GetChildren">Should the children also retrive children (deep load)</param>
        public virtual bool GetChildren(ZooBase model, bool GetChildren = true)
        {
            ZooModelsLogger.LogVerbose(_ts, "Error: The base should not be used to get an item.");
            LastError = "Error: The base should not be used to get an item.";
            return false;
        }

        /// <summary>
        /// Checks to see if an item exists.    
        /// </summary>
        /// <param name="FieldName">Name of the field to compare.</param>
        /// <param name="FieldValue">The value to compare.</param>
        public virtual bool Exists(string FieldName, string FieldValue)
        {
            ZooModelsLogger.LogInfo(_ts, "Error: ZooBaseRepository::Exists() ) - Called on the base class");
            this.LastError = "Error: ZooBaseRepository::Exists() ) - Called on the base class";
            return false;
        }

        /// <summary>
        /// Check to see if an item is dirty
        /// </summary>
        public bool IsDirty(ZooBase model)
        {
            if (model.Changes.Any())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Delete an item from the database.  Children will be deleted.
        /// </summary>
        /// <param name="Id">Item to delete.</param>
        public virtual bool Delete(Guid Id)
        {
            ZooModelsLogger.LogVerbose(_ts, "Error: The base should not be used to delete an item.");
            LastError = "Error: The base should not be used to delete an item.";
            return false;
        }

        /// <summary>
        /// Deletes all items that are children of the parent id provided.
        /// </summary>
        public virtual bool DeleteChildren(Guid ParentId)
        {
            ZooModelsLogger.LogVerbose(_ts, "Error: The base should not be used to delete an item.");
            LastError = "Error: The base should not be used to delete an item.";
            return false;
        }

        /// <summary>
        /// Delete an item from the database.  Children will be deleted.
        /// </summary>
        /// <param name="Ids">Items to delete.</param>
        public virtual bool Delete(List<Guid> Ids)
        {
            ZooModelsLogger.LogVerbose(_ts, "Error: The base should not be used to delete an item.");
            LastError = "Error: The base should not be used to delete an item.";
            return false;
        }

        public virtual List<ZooBase> ExecuteCustomStoredProcedure(string customStoredProcedureName, Dictionary<string, object> parameters)
        {
            ZooModelsLogger.LogInfo(_ts, "Error: ZooBaseRepository::ExecuteCustomStoredProcedure() ) - Called on the base class");
            this.LastError = "Error: ZooBaseRepository::ExecuteCustomStoredProcedure() ) - Called on the base class";
            return new List<ZooBase>();
        }

        /// <summary>
        /// Save an instance of ZooBase
        /// </summary>
        public virtual bool Save(ZooBase Model, SaveOptions SaveOptions = SaveOptions.Dirty)
        {
            ZooModelsLogger.LogVerbose(_ts, $"Error saving {Model.Name}.  Error: The base should not be used to save an item.");
            LastError = $"Error saving {Model.Name}.  Error: The base should not be used to save an item.";
            return false;
        }
    }
}
