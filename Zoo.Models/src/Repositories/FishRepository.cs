using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zoo.Models.DataAccess;
using Zoo.Models.Interfaces;
using Zoo.Models.Logging;
using Zoo.Models.QueryProviders;
using Zoo.Models.QueryProviders.Query;

namespace Zoo.Models.Repositories
{
    /// <summary>
    /// This is the data access class that is used to access Fish data. This is derived from
    /// the AnimalRepository class to provide all the functionality that an Animal Repository
    /// provides as well as all the functions needed to support the Fish Repository.
    /// </summary>
    public class FishRepository : AnimalRepository, IVersionRepository
    {
        #region Private Members

        static TraceSwitch _ts = new TraceSwitch(typeof(FishRepository).Name, "Fish repository used to load data.");

        #endregion
        #region Constructors

        public FishRepository(string connectionString = "")
            : base("")
        {
            // Set the incoming connection string and make sure it is not empty.
            ConnectionString = connectionString; if (string.IsNullOrWhiteSpace(ConnectionString)) ConnectionString = DefaultConnectionString;
        }

        #endregion
        #region Model Specific Get Functions

        /// <summary>
        /// This method gets the Fish from the database based on the ID that is
        /// passed to it. Note that it passes back the base object and the caller
        /// must cast it to the specific type that they need. If the Get fails, this
        /// will return an object (not null) but the ID will be Guid.Empty.
        /// This is the case so the caller can easily tell it failed without having
        /// to check for null.
        /// </summary>
        /// <param name="Id">Guid - The id of the object that is to be retrieved.</param>
        /// <returns>Animal</returns>
        public override ZooBase Get( Guid Id, bool GetChildren = true )
        {
            ZooModelsLogger.LogInfo( _ts, "Enter Get( Guid Id )" );
            LastError = string.Empty;

            // Make sure the caller is playing nice.
            var _fish = new Fish();

            // Log into the resource.
            bool hasToEndConnection = StartConnection( Connection );

            if ( Connection == null ) return _fish;

            // Now talk to the data access component.
            var _fda = new FishDA(ConnectionString) { Connection = Connection };

            try
            {
                // Make sure the incoming ID is valid.
                if ( Id == Guid.Empty ) return _fish;

                // Get the Model.
                _fish = _fda.Get( Id );
            }
            catch ( Exception ex )
            {
                ZooModelsLogger.LogError( _ts, "Error during Get( Id )", ex );
                LastError = _fda.LastError + " - " + ex.ToString();
            }
            finally
            {
                // Make sure the changes are cleared.
                _fish.Changes.Clear();

                // Close the connection if we are local.
                FinishConnection( hasToEndConnection );

            }

            ZooModelsLogger.LogInfo( _ts, "Exit Get( Guid Id )" );

            // Pass the model back.
            return _fish;
        }

        /// <summary>
        /// Gets the fish that match a field and value.
        /// </summary>
        /// <param name="FieldName"></param>
        /// <param name="FieldValue"></param>
        /// <returns>List<ZooBase></returns>
        public override List<ZooBase> Get( string FieldName, string FieldValue )
        {
            ZooModelsLogger.LogInfo( _ts, "Enter Get( string FieldName, string FieldValue )" );
            // Make sure the last error is empty.
            LastError = string.Empty;

            // Create the list container.
            var _list = new List<ZooBase>();

            // Log into the resource.
            bool hasToEndConnection = StartConnection( Connection );

            if ( Connection == null ) return _list;

            // Get the model from the database based on the column name and value specified.
            var _fda = new FishDA(ConnectionString) { Connection = Connection };

            try
            {
                // Make sure the field name is legit.
                if ( string.IsNullOrEmpty( FieldName ) )
                {
                    LastError = "A field name was not supplied.  Please enter a name and retry.";
                    ZooModelsLogger.LogError( _ts, "Error Getting by Field - " + LastError );
                    return new List<ZooBase>();
                }

                // Make sure the value is legit.
                if ( string.IsNullOrEmpty( FieldValue ) )
                {
                    LastError = "A field value was not supplied.  Please enter a value and retry.";
                    ZooModelsLogger.LogError( _ts, "Error Getting by Field - " + LastError );
                    return new List<ZooBase>();
                }

                // Get the model based on the field and value.
                _list.AddRange( _fda.Get( FieldName, FieldValue ) );
            }
            catch ( Exception ex )
            {
                ZooModelsLogger.LogError( _ts, "Error during Get( FieldName, FieldValue )", ex );
                LastError = _fda.LastError + " - " + ex.ToString();
            }
            finally
            {
                // Close the connection if we are local.
                FinishConnection( hasToEndConnection );

                ZooModelsLogger.LogInfo( _ts, "Exit Get( string FieldName, string FieldValue )" );
            }

            // Pass the list back.
            return _list;
        }

        /// <summary>
        /// This function gets all the fish and returns them as a list.
        /// </summary>
        public override List<ZooBase> GetAll()
        {
            // Make sure the last error is empty.
            LastError = string.Empty;

            // Create the list container.
            var _list = new List<ZooBase>();

            // Log into the resource.
            bool hasToEndConnection = StartConnection( Connection );

            if ( Connection == null ) return _list;

            FishDA _fda = null;

            try
            {
                // Return the full list.
                _fda = new FishDA(ConnectionString) { Connection = Connection };

                // Get the models.
                foreach ( var _fish in _fda.GetAll() )
                {
                    _fish.Changes.Clear();
                    _list.Add( _fish );
                }
            }
            catch ( Exception ex )
            {
                LastError = $"{_fda?.LastError} {ex.ToString()}";
                ZooModelsLogger.LogError( _ts, "Error during GetAll(). " + LastError );
            }
            finally
            {
                // Close the connection if we are local.
                FinishConnection( hasToEndConnection );
            }

            // Pass the list back.
            return _list;
        }

        /// <summary>
        /// Provides a Linq-friendly entrypoint for querying the Repository.
        /// </summary>
        /// <example> var query = FishRepository.QueryAll().Where( p => p.ModelType == "Fish" );
        /// foreach( Fish fish in query ) { // Your code here. }
        /// </example>
        /// <returns></returns>
        public ZooModelsQuery<Fish> QueryAll()
        {
            // Create the query provider.
            var fda = new FishDA(ConnectionString);
            // Create the query.
            return new ZooModelsQuery<Fish>(new FishProvider(fda));
        }

        /// <summary>
        /// This method gets all the stored versions of the Fish with the ID that is
        /// passed to it. If the ID is empty, an empty list is returned.
        /// </summary>
        /// <param name="id">Guid - The id of the object whose versions are to be retrieved.</param>
        /// <returns>List<ZooBase></returns>
        public override List<ZooBase> GetAllVersions( Guid id )
        {
            // Make sure the caller is playing nice.
            var _models = new List<ZooBase>();

            // Log into the resource.
            bool hasToEndConnection = StartConnection( Connection );

            if ( Connection == null ) return _models;

            // Now talk to the data access component.
            var _fda = new FishDA(ConnectionString) { Connection = Connection };

            // Make sure the incoming ID is valid.
            if ( id == Guid.Empty )
            {
                FinishConnection( hasToEndConnection );
                return _models;
            }

            try
            {
                // Get all the versions.
                foreach ( var _model in _fda.GetAllVersions( id ) )
                {
                    _models.Add( _model );
                }
            }
            catch ( Exception ex )
            {
                LastError = $"{_fda.LastError} {ex.ToString()}";
                ZooModelsLogger.LogError( _ts, "Error during GetAll(). " + LastError );
            }
            finally
            {
                // Close the connection if we are local.
                FinishConnection( hasToEndConnection );
            }

            // Pass the list back.
            return _models;
        }

        #endregion
        #region Specific data manipulation functions.

        /// <summary>
        /// This function checks to see if a model already exists based on the
        /// field and value pair.
        /// </summary>
        /// <param name="FieldName">string</param>
        /// <param name="FieldValue">string</param>
        /// <returns>bool</returns>
        public override bool Exists( string FieldName, string FieldValue )
        {
            ZooModelsLogger.LogInfo( _ts, "Enter Exists( string FieldName, string FieldValue )" );

            // Make sure the last error is empty.
            LastError = string.Empty;

            // Assume failure.
            bool _exists = false;

            // Log into the resource.
            bool hasToEndConnection = StartConnection( Connection );

            if ( Connection == null ) return false;

            // Get the model from the database based on the field and value that is passed in.
            var _da = new FishDA(ConnectionString) { Connection = Connection };

            try
            {
                // Make sure the field name is legit.
                if ( String.IsNullOrEmpty( FieldName ) )
                {
                    LastError = "A field name was not supplied for the existence check.  Please enter a name and retry.";
                    ZooModelsLogger.LogError( _ts, "Error checking existence - " + LastError );
                    return false;
                }

                // Make sure the value is legit.
                if ( String.IsNullOrEmpty( FieldValue ) )
                {
                    LastError = "A field value was not supplied for the existence check.  Please enter a value and retry.";
                    ZooModelsLogger.LogError( _ts, "Error checking existence - " + LastError );
                    return false;
                }

                // Check to see if the model exists based on the passed in parameters.
                _exists = _da.Exists( FieldName, FieldValue );

                ZooModelsLogger.LogInfo( _ts, "Exit Exists( string FieldName, string FieldValue )" );
            }
            catch ( Exception ex )
            {
                ZooModelsLogger.LogError( _ts, "Error during Exists( FieldName, FieldValue )", ex );
                LastError = _da.LastError + " - " + ex.ToString();
            }
            finally
            {
                // Close the connection if we are local.
                FinishConnection( hasToEndConnection );
            }

            // Return the result.
            return _exists;
        }

        /// <summary>
        /// This function deletes a single model from the database. Since it doesn't
        /// know which type it is deleting, or which tables it needs to get to, it will
        /// delete the base object as well as all derived data, by calling the delete
        /// function appropriate for the type of object it is.
        /// </summary>
        /// <param name="Id">Guid</param>
        /// <returns>bool</returns>
        public override bool Delete( Guid Id )
        {
            // Make sure the last error is empty.
            LastError = string.Empty;

            // Make sure the incoming Id is not empty, can't delete what isn't there.
            if ( Id == Guid.Empty ) return true;

            // Create a repo so we can do the real delete.
            var _repo = new AnimalRepository(ConnectionString);

            // Pull back the derived object to make sure we know what is being deleted.
            var _fish = _repo.Get( Id, false ) as Animal;

            // Make sure there was no error.
            if ( !string.IsNullOrWhiteSpace( _repo.LastError ) )
            {
                LastError = "Error deleteing. Could not get base derived object. Error: " + _repo.LastError;
                ZooModelsLogger.LogError(_ts, "Error deleteing. Could not get base derived object. Error: " + _repo.LastError );
                return false;
            }

            // Attempt to delete the children object first.
            if ( _fish.ModelType != "Fish" )
            {
                // Delete the children first.
                var _childrepo = ZooModelsSQLServerFactory.GetRepository( _fish.ModelType, ConnectionString ) as AnimalRepository;

                // Perform the delete on the child repo.
                if ( !_childrepo.DeleteDerived( Id, _fish.ModelType ) )
                {
                    LastError = _childrepo.LastError;
                    ZooModelsLogger.LogError( _ts, LastError );
                    return false;
                }
            }

            // Attempt to delete the base object.
            if ( !DeleteDerived( Id, _fish.ModelType ) )
            {
                ZooModelsLogger.LogError( _ts, LastError );
                return false;
            }

            // if we made it here. The delete is complete and we can return happy.
            return true;
        }

        /// <summary>
        /// This method gets the Model based on the ModelType and the id that is supplied
        /// without you having to know what type of object it is. 
        /// </summary>
        /// <param name="Id"></param>
        /// <param name="ModelType"></param>
        /// <returns>ZooBase</returns>
        public override ZooBase GetDerived( Guid Id, string ModelType, bool GetChildren = true )
        {
            // Make sure the ModelType is supplied.
            if ( string.IsNullOrEmpty( ModelType ) )
            {
                LastError = "FishRepository - GetDerived Error:: ModelType was not supplied";
                ZooModelsLogger.LogError( LastError );
                return new ZooBase();
            }

            // Return the base if that is what they want.
            if ( ModelType == "Fish" )
            {
                return Get( Id, GetChildren );
            }

            // Otherwise, get another repository object and call it's get function.
            return ZooModelsSQLServerFactory.GetRepository( ModelType, ConnectionString ).Get( Id, GetChildren );
        }

        /// <summary>
        /// This method deletes all objects with the id, from all tables needed to satisfy the 
        /// the given ModelType. This is a hard delete and there is nothing being left behind. This
        /// function also cascades, so the same process is called with the correct ModelType.
        /// </summary>
        /// <param name="Id">Guid</param>
        /// <param name="ModelType">string</param>
        /// <returns>bool</returns>
        public override bool DeleteDerived( Guid Id, string ModelType )
        {
            // Make sure the last error is empty.
            LastError = string.Empty;

            // Make sure the incoming Id is not empty, can't delete what isn't there.
            if ( Id == Guid.Empty ) return true;

            // Make sure the correct repo is being used.
            if ( ModelType != "Fish" )
            {
                // Delete the parent type data.
                var _parentRepo = ZooModelsSQLServerFactory.GetRepository( ModelType, ConnectionString ) as AnimalRepository;

                // Delete the data.
                if ( !_parentRepo.Delete( Id ) )
                {
                    LastError = _parentRepo.LastError;
                    ZooModelsLogger.LogError( _ts, LastError );
                    return false;
                }
            }

            // Start the connection.
            bool hasToEndConnection = StartConnection( Connection );

            if ( Connection == null ) return false;

            try
            {
                // Create the data access...
                var _fda = new FishDA(ConnectionString) { Connection = Connection };
                // Delete the Fish.
                if ( !_fda.Delete( Id ) )
                {
                    LastError = _fda.LastError;
                    ZooModelsLogger.LogError( _ts, LastError );
                    return false;
                }
            }
            finally
            {
                // Close the connection if we are local.
                FinishConnection( hasToEndConnection );
            }

            // If we made it here, the delete was successfull.
            return true;

        }

        /// <summary>
        /// This method saves the Model out to the data store. It passes the
        /// model on to the repository that matches its ModelType.
        /// </summary>
        /// <param name="Model"></param>
        /// <param name="SaveOptions"></param>
        /// <returns></returns>
        public override bool SaveDerived( ZooBase Model, SaveOptions SaveOptions = SaveOptions.Dirty )
        {
            ZooModelsLogger.LogVerbose( "FishRepository::SaveDerived - Entering Method" );

            try
            {
                // Make sure the model is the correct type.
                var _model = Model as Fish;

                // Check to make sure a Fish was passed in and the ModelType is set.
                if ( _model == null || string.IsNullOrWhiteSpace( _model.ModelType ) )
                {
                    string _error = "FishRepository::SaveDerived - Failed: Model isn't a Fish or ModelType isn't set.";
                    ZooModelsLogger.LogError( _error );
                    LastError = _error;
                    return false;
                }

                // Create the right repo and call it if we actually need to.
                if ( _model.ModelType == "Fish" )
                {
                    // Save the Model.
                    if ( !Save( _model, SaveOptions ) )
                    {
                        string _error = "FishRepository::SaveDerived - Failed: Couldn't save '" + _model.Name + "' - " + LastError + ".";
                        ZooModelsLogger.LogError( _error );
                        LastError = _error;
                        return false;
                    }

                    // If we were successful, return true.
                    return true;
                }
                else
                {
                    // Create a repository for the correct model to get back the correct strongly typed version of it.
                    var _repo = ZooModelsSQLServerFactory.GetRepository( _model.ModelType, ConnectionString );

                    // Make sure the repository is the correct type.
                    if ( _repo.GetType().Name != _model.ModelType + "Repository" )
                    {
                        string _error = "FishRepository::SaveDerived - Failed: The factory returned a " + _repo.GetType().Name +
                        " and we were expecting a " + _model.ModelType + "Repository.";
                        ZooModelsLogger.LogError( _error );
                        LastError = _error;
                        return false;
                    }

                    // Save the Model.
                    if ( !_repo.Save( _model, SaveOptions ) )
                    {
                        string _error = "FishRepository::SaveDerived - Failed: Couldn't save '" + _model.Name + "' - " + _repo.LastError + ".";
                        ZooModelsLogger.LogError( _error );
                        LastError = _error;
                        return false;
                    }

                    // If we were successful, return true.
                    return true;
                }
            }
            catch ( Exception ex )
            {
                string _error = "FishRepository::SaveDerived - Failed: .";
                ZooModelsLogger.LogError( _error, ex );
                LastError = _error;
                return false;
            }
            finally
            {
                ZooModelsLogger.LogVerbose( "FishRepository::SaveDerived - Exiting Method" );
            }
        }

        /// <summary>
        /// Deletes all children for a fish with the supplied parentId.
        /// </summary>
        /// <param name="ParentId"></param>
        /// <returns>bool</returns>
        public override bool DeleteChildren( Guid ParentId )
        {
             // Pass it back to base first. Animals have some children.
            if ( !base.DeleteChildren( ParentId ) )
            {
                ZooModelsLogger.LogError( _ts, LastError );

                return false;
            }

            return true;
        }

        /// <summary>
        /// This function takes in a list of ids and deletes the rows that have those ids one
        /// at a time. The caller is responsible for making sure that all ids are of the same model type.
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        public override bool Delete(List<Guid> Ids)
        {
            // Check to see if there are any rows to process.
            if ( Ids.Count == 0)
            {
                // Since there are no ids to process, we are done.
                return true;
            }

            // Delete each id in turn.
            foreach (Guid id in Ids )
            {
                // Call our delete function.
                if ( !Delete( id ) )
                {
                    // Exit if there is an error.
                    return false;
                }
            }

            // We are done, pass it back.
            return true;
        }

        /// <summary>
        /// This method saves the model to the data store. It saves the base data
        /// and the derived data in one method, if the model is dirty or save
        /// options were given.
        /// </summary>
        /// <param name="model">ZooBase.</param>
        /// <param name="SaveOptions">SaveOptions</param>
        /// <returns>bool</returns>
        public override bool Save( ZooBase model, SaveOptions SaveOptions = SaveOptions.Dirty )
        {
            // Make sure the last error is empty.
            LastError = string.Empty;

            ZooModelsLogger.LogInfo( _ts, "Enter Save" );

            // Make sure the passed in code is the right type.
            var _model = model as Fish;

            // Make sure the model is the correct type based on the Repo we are working with.
            if ( _model == null )
            {
                LastError = "The model passed in, was a '" + model.GetType().Name + "', please call the correct Repository save method.";
                ZooModelsLogger.LogVerbose( _ts, "Fish::Save - Error: " + LastError + "." );
                return false;
            }

            // Log into the resource.
            bool hasToEndConnection = StartConnection( Connection );

            if ( Connection == null ) return false;

            try
            {
                // Call our Save() function only if the object is dirty.
                if ( _model.IsDirty || SaveOptions != SaveOptions.Dirty )
                {
                    if ( !base.Save( _model, SaveOptions ) )
                    {
                        FinishConnection( hasToEndConnection );
                        return false;
                    }

                    // Create the appropriate data access class.
                    var _fda = new FishDA(ConnectionString);

                    // Set the connection in the data access class.
                    _fda.Connection = Connection;

                    // Save the fish data to the database.
                    if ( !_fda.Save( _model ) )
                    {
                        LastError = _fda.LastError;
                        FinishConnection( hasToEndConnection );
                        return false;
                    }
                }
            }
            catch ( Exception ex )
            {
                ZooModelsLogger.LogError( _ts, string.Format( "Error saving Fish {0}", _model.Name ), ex );
                LastError = ex.ToString();
                FinishConnection( hasToEndConnection );
                return false;
            }

            // If the Id is empty, we are done.
            if ( _model.Id == Guid.Empty )
            {
                ZooModelsLogger.LogInfo( _ts, "Exit Save" );
                FinishConnection( hasToEndConnection );
                return true;
            }

            ZooModelsLogger.LogInfo( _ts, "Exit Save" );

            // Clear all the changes.
            _model.Changes.Clear();

            // Close the connection if we are local.
            FinishConnection( hasToEndConnection );

            // Pass back success.
            return true;
        }

        #endregion
    }
}
