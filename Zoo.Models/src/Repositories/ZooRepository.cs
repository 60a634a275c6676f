/*
 * Loads, checks, saves and removes zoo records through ZooDA, and links each zoo to one aquarium
 * through AquariumRepository and to an ordered animal list through AnimalRepository and the
 * Zoo_Animals_Animal link table. Every database method follows the same pattern. It takes the flag
 * returned by StartConnection, points each data access object and child repository at this
 * repository's Connection, and hands the flag back to FinishConnection at exit, so nested calls
 * share one connection. Errors are logged under _ts and copied into LastError, while the return
 * value is only false or an empty result. Reading with children sets IsFullyLoaded, and Save
 * writes the aquarium and animal links only when that flag is true, so a shallow load followed by
 * a save leaves the links alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Data;
using System.Linq;
using Zoo.Models.Logging;
using Zoo.Models.DataAccess;
using Zoo.Models.QueryProviders;
using Zoo.Models.QueryProviders.Query;
using SqlClient = System.Data.SqlClient;

namespace Zoo.Models.Repositories
{
    public class ZooRepository : ZooBaseRepository, Interfaces.IChildrenRepository, Interfaces.IVersionRepository
    {
        /// <summary>
        /// All logging calls in this class pass this switch, so the level configured under the name
        /// "ZooRepository" decides which info, verbose and error messages are written.
        /// </summary>
        static private TraceSwitch _ts =
            new TraceSwitch(typeof(ZooRepository).Name, "Zoo repository used to load data.");

        /// <summary>
        /// Initializes a new instance of the Zoo Repository class.
        /// </summary>
        /// <param name="connectionString">A connection string to be used to call the database.</param>
        public ZooRepository(string connectionString = "")
        {
            ConnectionString = connectionString;
            // A null, empty or whitespace-only argument, including the default "", falls back to
            // DefaultConnectionString, so a parameterless construction uses the base class
            // default.
            if (string.IsNullOrWhiteSpace(ConnectionString)) ConnectionString = DefaultConnectionString;
        }

        #region Read_One
        /// <summary>
        /// Loads one zoo by Id and, when GetChildren is true, also loads its aquarium and animals
        /// through GetChildren(model), storing that call's result in IsFullyLoaded. An empty Id or
        /// a missing connection returns a new blank Zoo rather than null, so callers must check the
        /// Id or LastError to tell a miss from a hit.
        /// </summary>
        public override ZooBase Get(Guid Id, bool GetChildren = true)
        {
            ZooModelsLogger.LogInfo(_ts, "Enter Get( Guid Id )");
            LastError = string.Empty;
            // The model starts as a blank Zoo so that the finally block can always clear its
            // Changes, even when da.Get throws or the Id is empty.
            Zoo model = new Zoo();
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return model;

            ZooDA da = new ZooDA(ConnectionString);
            // The data access object is pointed at the repository's connection, so its query runs
            // on the connection started above.
            da.Connection = (SqlClient.SqlConnection)Connection;

            try
            {
                // Return if no Id is supplied.
                if (Id == Guid.Empty)
                {
                    // Returning inside the try still runs the finally block, so the blank model's
                    // Changes are cleared and the connection flag is handed to FinishConnection.
                    return model;
                }

                model = da.Get(Id);
                if (GetChildren)
                {
                    // A failed child load sets LastError and returns false, but the zoo itself is
                    // still returned, with IsFullyLoaded false.
                    model.IsFullyLoaded = this.GetChildren(model);
                }
                else
                {
                    // Marks the model as shallow, so a later Save skips the aquarium save and the
                    // animal link rewrite.
                    model.IsFullyLoaded = false;
                }
            }
            catch (Exception ex)
            {
                ZooModelsLogger.LogError(_ts, "Error during Get( Id )", ex);
                // LastError joins the data layer's own message to the full exception text. If
                // da.Get threw, model is still the blank Zoo created above.
                LastError = da.LastError + " - " + ex.ToString();
            }
            finally
            {
                ZooModelsLogger.LogInfo(_ts, "Exit Get( Guid Id )");
                // Clearing Changes after the children are attached means the property assignments
                // made while loading are not counted as user edits.
                model.Changes.Clear();
                FinishConnection(hasToEndConnection);
            }

            return model;
        }
        #endregion Read_One

        #region Read_FirstBy
        /// <summary>
        /// Looks up the zoos whose column FieldName matches FieldValue and returns all of them as
        /// shallow models. An empty name or value sets LastError and returns an empty list without
        /// querying, so an empty result can mean either "no match" or "bad input".
        /// </summary>
        public override List<ZooBase> Get(string FieldName, string FieldValue)
        {
            ZooModelsLogger.LogInfo(_ts, "Enter Get( string FieldName, string FieldValue )");
            LastError = string.Empty;

            var modelBases = new List<ZooBase>();
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return modelBases;

            ZooDA da = new ZooDA(ConnectionString);
            da.Connection = (SqlClient.SqlConnection)Connection;

            try
            {
                // Return if no FieldName is supplied.
                if (String.IsNullOrEmpty(FieldName))
                {
                    LastError = "A field name was not supplied.  Please enter a name and retry.";
                    ZooModelsLogger.LogError(_ts, "Error Getting by Field - " + LastError);
                    // This return is inside the try, so the finally block still finishes the
                    // connection and logs the exit.
                    return new List<ZooBase>();
                }

                // Return if no FieldValue is supplied.
                if (String.IsNullOrEmpty(FieldValue))
                {
                    LastError = "A field value was not supplied.  Please enter a value and retry.";
                    ZooModelsLogger.LogError(_ts, "Error Getting by Field - " + LastError);
                    return new List<ZooBase>();
                }

                // Get the object from the database with the FieldName supplied.
                modelBases.AddRange(da.Get(FieldName, FieldValue));
                // Clear the changes tracked for this object.
                modelBases.ForEach(x => { x.IsFullyLoaded = false; x.Changes.Clear(); });
                return modelBases;
            }
            catch (Exception ex)
            {
                ZooModelsLogger.LogError(_ts, "Error during Get( FieldName, FieldValue )", ex);
                LastError = da.LastError + " - " + ex.ToString();
            }
            finally
            {
                FinishConnection(hasToEndConnection);
                ZooModelsLogger.LogInfo(_ts, "Exit Get( string FieldName, string FieldValue )");
            }

            // Execution reaches this line only after an exception, because every other path
            // returns inside the try. modelBases is then empty or holds what AddRange managed to
            // add.
            return modelBases;
        }
        #endregion Read_FirstBy

        #region Read_All
        /// <summary>
        /// Returns a list of all Zoos.
        /// </summary>
        /// <returns>A list of Zoos supplied by the DataAccess Layer.</returns>
        public override List<ZooBase> GetAll()
        {
            // Returns every zoo as a shallow model with its changes cleared. On error, LastError
            // is set and the list holds any rows added before the exception.
            LastError = string.Empty;
            var modelBases = new List<ZooBase>();
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return modelBases;

            // da is created inside the try, so the catch reads its LastError through ?. in case
            // the constructor itself threw.
            ZooDA da = null;
            
            try
            {
                da = new ZooDA(ConnectionString);
                da.Connection = (SqlClient.SqlConnection)Connection;

                foreach (var t in da.GetAll())
                {
                    t.IsFullyLoaded = false;
                    t.Changes.Clear();
                    modelBases.Add(t);
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("{0} {1}", da?.LastError, ex.ToString());
                ZooModelsLogger.LogError(_ts, "Error during GetAll(). " + LastError);
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            return modelBases;
        }

        /// <summary>
        /// Retuns an IQueryable that can be used with LINQ queries.
        /// </summary>
        /// <returns>An instance of the Zoo Query provider.</returns>
        public ZooModelsQuery<Zoo> QueryAll()
        {
            // The ZooDA is built from the connection string alone and is not given this
            // repository's Connection. No connection is started here, so when and how the query
            // runs is left to ZooProvider.
            var da = new ZooDA(ConnectionString);
            return new ZooModelsQuery<Zoo>(new ZooProvider(da));
        }

        public override List<ZooBase> GetAllVersions(Guid id)
        {

            // Returns every stored version of one zoo, each marked as shallow. Unlike GetAll, it
            // leaves each version's Changes as the data layer produced them.
            var modelBases = new List<ZooBase>();
            ZooDA da = null;
            // An empty Id returns an empty list before any connection is started.
            if (id == Guid.Empty) return modelBases;
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return modelBases;

            try
            {
                da = new ZooDA(ConnectionString);
                da.Connection = (SqlClient.SqlConnection)Connection;

                foreach (var t in da.GetAllVersions(id))
                {
                    t.IsFullyLoaded = false;
                    modelBases.Add(t);
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("{0} {1}", da?.LastError, ex.ToString());
                ZooModelsLogger.LogError(_ts, "Error during GetAll(). " + LastError);
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            return modelBases;
        }
        #endregion Read_All

        #region Read_Children_By_Parent_Id

        /// <summary>
        /// Reloads the children of an already loaded zoo. It replaces OnSiteAquarium with a fresh
        /// load by the aquarium's current Id and replaces Animals with the ordered list from
        /// Get_Animals. It then removes the "OnSiteAquarium" and "Animals" entries from Changes so
        /// the reload does not look like an edit. It returns false if either load reported an
        /// error.
        /// </summary>
        public override bool GetChildren(ZooBase model, bool GetChildren = true)
        {
            LastError = string.Empty;
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return false;

            // The cast with as expects the caller to pass a Zoo.
            Zoo Model = model as Zoo;
            var isAllLoaded = true;

            AquariumRepository OnSiteAquariumRepository = new AquariumRepository(ConnectionString);
            OnSiteAquariumRepository.Connection = Connection;
            // The aquarium is looked up by the Id already held on Model.OnSiteAquarium, not
            // through the link query used by Get_OnSiteAquarium. The child repository shares this
            // connection, and GetChildren is passed on for grandchildren.
            Model.OnSiteAquarium = OnSiteAquariumRepository.Get(Model.OnSiteAquarium.Id, GetChildren) as Aquarium;

            // Failure is detected through the child repository's LastError, not through the
            // returned object.
            if (!String.IsNullOrWhiteSpace(OnSiteAquariumRepository.LastError))
            {
                LastError = "Error getting child object OnSiteAquarium: " + OnSiteAquariumRepository.LastError;
                ZooModelsLogger.LogError(_ts, LastError);
                FinishConnection(hasToEndConnection);
                return false;
            }

            // ToList copies the matching entries first, so Changes is not modified while it is
            // being enumerated.
            Model.Changes.Where(i => i.Key == "OnSiteAquarium").ToList().ForEach(c => Model.Changes.Remove(c));
            // Get_Animals returns ZooBase items in link-table order. Cast<Animal> throws if an
            // item is some other type, and null items pass through unchanged.
            Model.Animals = new ObservableCollection<Animal>(Get_Animals(Model.Id, GetChildren).Cast<Animal>().ToList());
            // Get_Animals reports its errors through this repository's LastError, which is why
            // that field is tested here. For example, a zoo with an empty Id makes Get_Animals set
            // LastError and return an empty collection, so Animals becomes empty and this method
            // returns false.
            if (!String.IsNullOrEmpty(LastError))
            {
                FinishConnection(hasToEndConnection);
                return false;
            }
            Model.Changes.Where(i => i.Key == "Animals").ToList().ForEach(c => Model.Changes.Remove(c));
            
            // Both child loads succeeded by this point, so the model is marked as fully loaded and
            // Save may write its children.
            Model.IsFullyLoaded = isAllLoaded;
            FinishConnection(hasToEndConnection);
            return isAllLoaded;
        }
        #endregion Read_Children_By_Parent_Id

        #region Exists_One
        /// <summary>
        /// Checks if the Zoo exists.
        /// </summary>
        /// <param name="FieldName">A field name to check.</param>
        /// <param name="FieldValue">A field value to check..</param>
        /// <returns>True or false depending on the existence of the Zoo.</returns>
        public override bool Exists(string FieldName, string FieldValue)
        {
            // Checks whether a zoo row with FieldName equal to FieldValue exists. An empty name or
            // value sets LastError and returns false, so a false result only means "not found"
            // when LastError is empty.
            ZooModelsLogger.LogInfo(_ts, "Enter Exists( string FieldName, string FieldValue )");
            LastError = string.Empty;
            bool returnValue = false;
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return false;

            ZooDA da = new ZooDA(ConnectionString);
            da.Connection = (SqlClient.SqlConnection)Connection;
            try
            {
                // Return if no FieldName is supplied.
                if (String.IsNullOrEmpty(FieldName))
                {
                    LastError = "A field name was not supplied for the existence check.  Please enter a name and retry.";
                    ZooModelsLogger.LogError(_ts, "Error checking existence - " + LastError);
                    return false;
                }

                // Return if no FieldValue is supplied.
                if (String.IsNullOrEmpty(FieldValue))
                {
                    LastError = "A field value was not supplied for the existence check.  Please enter a value and retry.";
                    ZooModelsLogger.LogError(_ts, "Error checking existence - " + LastError);
                    return false;
                }

                returnValue = da.Exists(FieldName, FieldValue);
                // The exit message is logged only on the successful path; error paths log their
                // own message instead.
                ZooModelsLogger.LogInfo(_ts, "Exit Exists( string FieldName, string FieldValue )");
            }
            catch (Exception ex)
            {
                ZooModelsLogger.LogError(_ts, "Error during Exists( FieldName, FieldValue )", ex);
                LastError = da.LastError + " - " + ex.ToString();
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }
            return returnValue;
        }
        #endregion Exists_One

        #region Delete_One

        public override bool Delete(Guid Id)
        {
            // Deletes one zoo through ZooDA.Delete. A false result or an exception becomes false
            // with a LastError of the form "Error deleting Zoo Id <id>.  Error: ...". This method
            // itself makes no calls for the aquarium or the animal links; DeleteChildren removes
            // the animal links separately.
            ZooModelsLogger.LogInfo(_ts, "Enter Delete( Guid Id )");
            LastError = string.Empty;
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return false;

            ZooDA da = new ZooDA(ConnectionString);
            da.Connection = (SqlClient.SqlConnection)Connection;

            try
            {
                if (!da.Delete(Id))
                {
                    ZooModelsLogger.LogVerbose(_ts, "Error deleting Zoo Id " + Id.ToString() + ".  Error: " + da.LastError);
                    LastError = "Error deleting Zoo Id " + Id.ToString() + ".  Error: " + da.LastError;
                    return false;
                }

            }
            catch (Exception ex)
            {
                ZooModelsLogger.LogVerbose(_ts, "Error deleting Zoo Id " + Id.ToString() + ".  Error: " + ex.Message);
                // Only ex.Message is kept here, whereas the read methods keep the full
                // ex.ToString() with its stack trace.
                LastError = "Error deleting Zoo Id " + Id.ToString() + ".  Error: " + ex.Message;
                // Returning from the catch still runs the finally block, so the connection flag is
                // handed back on failure too.
                return false;
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            ZooModelsLogger.LogInfo(_ts, "Exiting Delete( Guid Id )");
            return true;
        }

        /// <summary>
        /// Removes the link to the Animals.
        /// </summary>
        /// <param name="ParentId">The owning parent id to use to delete the children by.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        public override bool DeleteChildren(Guid ParentId)
        {
            // Removes every Zoo_Animals_Animal link for ParentId through Delete_Animals(ParentId).
            // On failure, the fixed message below replaces the more specific LastError that
            // Delete_Animals set.
            if (!DeleteChildren(ParentId, "Animals"))
            {
                LastError = "Couldn't remove Animals from ZooAnimals table.";
                return false;
            }

            return true;
        }

        public override bool Delete(List<Guid> Ids)
        {
            // An empty list succeeds at once. Otherwise the Ids are deleted in order and the loop
            // stops at the first failure. For example, with [a, b, c] and b failing, a stays
            // deleted, c is never attempted and LastError describes b.
            if (Ids.Count == 0) { return true; }

            foreach (var id in Ids)
            {
                if (!Delete(id))
                {
                    return false;
                }
            }

            return true;
        }
        #endregion Delete_One

        #region Create_or_Update
        /// <summary>
        /// Uses the Id to determine how to save the Zoo.  If the Id is empty, then insert
        /// the Zoo, else update the Zoo.
        /// </summary>
        /// <param name="model">The Zoo to save or update.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        public override bool Save(ZooBase model, SaveOptions SaveOptions = Models.SaveOptions.Dirty)
        {
            // Saves in a fixed order: the aquarium, then the zoo row, then the animal links. The
            // child steps run only when the model is fully loaded and SaveOptions is Dirty or All.
            // The zoo row is written when it is dirty or when SaveOptions is anything but Dirty.
            // For example, any other option value skips both child steps but forces the zoo row to
            // be written.
            LastError = string.Empty;
            ZooModelsLogger.LogInfo(_ts, "Enter Save");

            var Model = model as Zoo;
            // A model that is not a Zoo is rejected before any connection is started.
            if (Model == null)
            {
                LastError = "The model passed in, was a '" + model.GetType().Name + "', please call the correct Repository save method.";
                ZooModelsLogger.LogVerbose(_ts, "Zoo::Save - Error: " + LastError + ".");
                return false;
            }

            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return false;

            try
            {
                // create the da
                ZooDA da = new ZooDA(ConnectionString);
                da.Connection = (SqlClient.SqlConnection)Connection;

                // create a child repository for OnSiteAquarium
                AquariumRepository childRepository = new AquariumRepository(ConnectionString);
                // The aquarium repository shares this connection, so the aquarium and zoo saves run on
                // the same connection.
                childRepository.Connection = Connection;

                // First save the child objects only if they are loaded; and only if the save options are suitable.
                if (Model.IsFullyLoaded && (SaveOptions == Models.SaveOptions.Dirty || SaveOptions == Models.SaveOptions.All))
                {

                    // The aquarium is saved before the zoo row, with the same SaveOptions. If it
                    // fails, the zoo row is not written and the aquarium's LastError is included in
                    // the message.
                    if (!childRepository.Save(Model.OnSiteAquarium, SaveOptions))
                    {
                        LastError = "Error occured saving child property OnSiteAquarium : " + childRepository.LastError;
                        return false;
                    }
                }

                try
                {
                    // Save the zoo only if it's dirty, or the save options are set to save clean objects as well.
                    if (Model.IsDirty || SaveOptions != Models.SaveOptions.Dirty)
                    {
                        // The data layer reports a failed save through a false result and its
                        // LastError, which is copied here; exceptions are caught separately below.
                        if (!da.Save(Model))
                        {
                            LastError = da.LastError;
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LastError = ex.ToString();
                    return false;
                }

                //
                // If the id of the object is empty, then return.
                //
                if (Model.Id == Guid.Empty)
                {
                    ZooModelsLogger.LogInfo(_ts, "Exit Save");
                    return true;
                }

                //
                // Save all children.
                //
                if (Model.IsFullyLoaded && (SaveOptions == Models.SaveOptions.Dirty || SaveOptions == Models.SaveOptions.All))
                {
                    ZooModelsLogger.LogVerbose(_ts, "Save Animals data.");
                    // Model.Animals is passed as IEnumerable<ZooBase> through interface covariance.
                    // That selects the list overload, which rewrites all links for this zoo in
                    // collection order.
                    if (!Save_Animals(Model.Id, Model.Animals, SaveOptions)) { return false; }
                }

                ZooModelsLogger.LogInfo(_ts, "Exit Save");
                // Changes are cleared only after the zoo and its children succeeded, so a failed save
                // keeps the tracked changes for another attempt.
                Model.Changes.Clear();
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            return true;
        }
        #endregion Create_or_Update

        #region GetChildren

        /*Mapping of retrieving the child datastore.*/

        /// <summary>
        /// Retrieves the related children objects for the Zoo.
        /// </summary>
        /// <param name="parentId">The parent id to use as a reference.</param>
        /// <param name="propertyName">The property name to retrieve the related child data for.</param>
        /// <param name="GetChildren">A value whether to retrieve grand-child objects as well.</param>
        /// <returns>An observable collection of ZooBase objects.</returns>
        public virtual ObservableCollection<ZooBase> GetChildren(Guid ParentId, string PropertyName, bool GetChildren = true)
        {
            // Returns the children stored under the named property. "OnSiteAquarium" yields at
            // most one item and "Animals" yields the ordered list. Any other name sets LastError
            // and returns an empty collection.
            switch (PropertyName)
            {
                case "OnSiteAquarium":
                    return Get_OnSiteAquarium(ParentId, GetChildren);
                case "Animals":
                    return Get_Animals(ParentId, GetChildren);
                default:
                    LastError = "Could not find any children with PropertyName " + PropertyName;
                    return new ObservableCollection<ZooBase>();
            }
        }

        /// <summary>
        /// Retrieves the related object for the Zoo.
        /// </summary>
        /// <param name="ParentId">The parent id to use to as a reference.</param>
        /// <param name="GetChildren">A value whether to retrieve grand-child objects as well.</param>
        /// <returns>An observable collection of ZooBase objects.</returns>
        private ObservableCollection<ZooBase> Get_OnSiteAquarium(Guid ParentId, bool GetChildren = true)
        {
            // Finds the aquarium linked to ParentId by reading the OnSiteAquariumId column from
            // the Zoo_OnSiteAquariumIdByParentId query, then loads that aquarium. The result holds
            // one item, or is empty when there is no row, the column is DB null, or an error
            // occurred.
            var hasToEndConnection = StartConnection(Connection);

            var result = new ObservableCollection<ZooBase>();

            if (Connection == null)
                return result;

            try
            {
                LastError = string.Empty;
                ZooModelsLogger.LogInfo(_ts, "Enter Get_Zoo_OnSiteAquarium");
                var daZoo_OnSiteAquariumFk = new ZooDA(ConnectionString);
                daZoo_OnSiteAquariumFk.Connection = (SqlClient.SqlConnection)Connection;
                // An empty connection string is passed; the repository is then given this
                // connection directly.
                var repository = new AquariumRepository("");
                repository.Connection = Connection;
                // new Guid() equals Guid.Empty, so id stays empty when no row is read or the
                // column is DB null.
                Guid id = new Guid();

                // The using block disposes the reader even on the early return inside it.
                using (IDataReader reader = daZoo_OnSiteAquariumFk.Get("Zoo_OnSiteAquariumIdByParentId", ParentId, "ParentId"))
                {
                    // The data layer's LastError is checked before the reader is used, and the
                    // error is copied here with the parent Id added.
                    if (!String.IsNullOrWhiteSpace(daZoo_OnSiteAquariumFk.LastError))
                    {
                        ZooModelsLogger.LogError(_ts, $"Error loading OnSiteAquarium for Zoo Id = {ParentId}, Error = {daZoo_OnSiteAquariumFk.LastError}");
                        LastError = $"Error loading OnSiteAquarium for Zoo Id = {ParentId}. Error {daZoo_OnSiteAquariumFk.LastError}";
                        return result;
                    }

                    // Only the first row is read; any further rows are ignored.
                    if (reader.Read())
                    {
                        if (!reader.IsDBNull(reader.GetOrdinal("OnSiteAquariumId"))) id = reader.GetGuid(reader.GetOrdinal("OnSiteAquariumId"));
                    }

                    reader.Close();
                }

                // A zoo with no linked aquarium is a normal result: the collection is empty and
                // LastError stays empty.
                if (id == Guid.Empty)
                {
                    return result;
                }

                var item = repository.Get(id, GetChildren) as Aquarium;
                if (!String.IsNullOrWhiteSpace(repository.LastError))
                {
                    ZooModelsLogger.LogError(_ts, $"Error loading OnSiteAquarium for Zoo Id = {ParentId}, Error = {repository.LastError}");
                    LastError = $"Error loading OnSiteAquarium for Zoo Id = {ParentId}, Error = {repository.LastError}";
                    return result;
                }

                result.Add(item);
                return result;
            }
            catch (Exception ex)
            {
                ZooModelsLogger.LogError(_ts, $"Error loading OnSiteAquarium for Zoo Id = {ParentId}, Error = {ex.ToString()}");
                LastError = $"Error loading OnSiteAquarium for Zoo. Id = {ParentId}, Error {ex.ToString()}";
                return result;
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }
        }

        /// <summary>
        /// Retrieves the related object for the Zoo.
        /// </summary>
        /// <param name="ParentId">The parent id to use to as a reference.</param>
        /// <param name="GetChildren">A value whether to retrieve grand-child objects as well.</param>
        /// <returns>An observable collection of ZooBase objects.</returns>
        private ObservableCollection<ZooBase> Get_Animals(Guid ParentId, bool GetChildren = true)
        {
            // Reads the child Ids and their ModelType from the Zoo_Animals_Animal link table
            // through AnimalDA.GetByParentId. It then loads each child with
            // AnimalRepository.GetDerived, passing its ModelType and the GetChildren flag, so the
            // order of the result follows the order GetByParentId returns.
            ObservableCollection<ZooBase> models = new ObservableCollection<ZooBase>();
            ZooModelsLogger.LogInfo(_ts, "Enter Get_Animals");
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return models;

            try
            {
                // Return if no ParentId is supplied.
                if (ParentId == Guid.Empty)
                {
                    // An empty ParentId counts as an error here, so GetChildren(model) fails for a
                    // zoo that has no Id yet.
                    LastError = "Get_Animals Failed:: ParentId was not supplied.";
                    ZooModelsLogger.LogError(_ts, LastError);
                    return models;
                }
                ZooModelsLogger.LogVerbose(_ts, "Query AnimalsRepository by animals Id");
                List<Animal> children = new List<Animal>();

                // query each child table item and create a parent child xref and also query each child.
                ZooModelsLogger.LogVerbose(_ts, "Loop through and load animals children");

                var da = new AnimalDA(ConnectionString);
                da.Connection = (SqlClient.SqlConnection)Connection;

                var repository = new AnimalRepository(ConnectionString);
                repository.Connection = Connection;
                // The list holds Animal objects that are used only for their Id and ModelType.
                var ids = da.GetByParentId(ParentId, "Zoo_Animals_Animal");

                foreach (var id in ids)
                {
                    // Each child is loaded on the shared connection, so grandchildren are loaded
                    // as well when GetChildren is true.
                    children.Add(repository.GetDerived(id.Id, id.ModelType, GetChildren) as Animal);
                }

                ZooModelsLogger.LogVerbose(_ts, "Create an observable collection from the list of Animalss");
                // The result collection is built only after every child has loaded, so an
                // exception midway returns the initial empty collection rather than a partial
                // list.
                models = new ObservableCollection<ZooBase>(children);

            }
            catch (Exception ex)
            {
                ZooModelsLogger.LogError(_ts, string.Format("Error loading Animals for Animals Id = {0}", ParentId), ex);
                LastError = string.Format("Error loading Animals for Animals Id = {0}. Exception {1}", ParentId, ex.ToString());
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            return models;
        }

        #endregion GetChildren

        #region SaveChild Methods

        /*Mapping of saving the child datastore.*/

        /// <summary>
        /// Uses the Id to determine if the child should be saved.  If the Id is empty, then insert
        /// the assigned child id, else update the child.
        /// </summary>
        /// <param name="parentId">The owning parent Id.</param>
        /// <param name="child">The child to save.</param>
        /// <param name="propertyName">The property name to determine what table to save the data in.</param>
        /// <param name="index">The index to save the xref table with, to assign position order.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        public virtual bool SaveChild(Guid ParentId, ZooBase Child, string PropertyName, int Index = -1, SaveOptions SaveOptions = Models.SaveOptions.Dirty)
        {
            // Only "Animals" is accepted. The aquarium is saved by Save itself, so
            // "OnSiteAquarium" falls to the default branch and sets LastError.
            switch (PropertyName)
            {
                case "Animals":
                    return Save_Animals(ParentId, Child, Index, SaveOptions);
                default:
                    LastError = "Could not find any children with PropertyName " + PropertyName;
                    return false;
            }
        }

        /// <summary>
        /// Saves the supplied enumerable of ZooBase children objects.
        /// </summary>
        /// <param name="ParentId">The parent id to associate with the child data.</param>
        /// <param name="Children">The enumerable of ZooBase children items.</param>
        /// <param name="PropertyName">The name of the property to save for the parent.  This will identify the table to save the child objects with.</param>
        /// <param name="SaveOptions">The save options to specify how to save the child objects.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        public virtual bool SaveChildren(Guid ParentId, IEnumerable<ZooBase> Children, string PropertyName, SaveOptions SaveOptions = Models.SaveOptions.Dirty)
        {
            // Only "Animals" is accepted. The list overload of Save_Animals replaces every link
            // for ParentId with the given collection.
            switch (PropertyName)
            {
                case "Animals":
                    return Save_Animals(ParentId, Children, SaveOptions);
                default:
                    LastError = "Could not find any children with PropertyName " + PropertyName;
                    return false;
            }
        }
    

        /// <summary>
        /// Saves the supplied child AnimalsBase object.
        /// </summary>
        /// <param name="ParentId">The parent id to associate with the child data.</param>
        /// <param name="Child">The child AnimalsBase object to save.</param>
        /// <param name="Index">The index to save the child object with.</param>
        /// <param name="SaveOptions">The save options to specify how to save the child objects.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        public bool Save_Animals(Guid ParentId, ZooBase Child,
                                int Index = -1, SaveOptions SaveOptions = Models.SaveOptions.Dirty)
        {
            // Saves one animal through SaveDerived, then writes its link to ParentId at position
            // Index through UpdateXref. Links to other animals of the same zoo are left in place,
            // and Index is passed as given, including the default -1.
            LastError = string.Empty;
            ZooModelsLogger.LogInfo(_ts, "Enter Save_Zoo_Animals");
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return false;

            try
            {
                ZooDA da = new ZooDA(ConnectionString);
                da.Connection = (SqlClient.SqlConnection)Connection;

                //Create a new child repository.
                AnimalRepository childRepository = new AnimalRepository(ConnectionString);
                childRepository.Connection = Connection;

                // save the child item.
                if (!childRepository.SaveDerived(Child, SaveOptions))
                {
                    LastError = childRepository.LastError;
                    return false;
                }

                // update the child to parent Xref table with the child id.
                if (!da.UpdateXref("Zoo_Animals_Animal",
                                ParentId, Child.Id, Index))
                {
                    LastError = da.LastError;
                    return false;
                }
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }
            ZooModelsLogger.LogInfo(_ts, string.Format("Finished saving all children for Zoo Id {0}", ParentId));
            ZooModelsLogger.LogInfo(_ts, "Exit Save_Zoo_Animals");
            return true;
        }

        /// <summary>
        /// Saves the supplied AnimalsBase objects.
        /// </summary>
        /// <param name="ParentId">The parent id to associate with the child data.</param>
        /// <param name="Children">The child AnimalsBase object to save.</param>
        /// <param name="SaveOptions">The save options to specify how to save the child objects.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        private bool Save_Animals(Guid ParentId, IEnumerable<ZooBase> Children,
                                 SaveOptions SaveOptions = Models.SaveOptions.Dirty)
        {
            // return if no parent id was supplied.
            if (ParentId == Guid.Empty)
                return true;

            // Rewrites all animal links for ParentId. It saves every child, deletes all existing
            // links, then writes new links numbered 0 to n-1 in enumeration order. For example,
            // with children [A, B, C] and old links [C, D], the result is A at 0, B at 1 and C at
            // 2, and D is unlinked. An empty ParentId returns true without doing anything.
            LastError = string.Empty;

            ZooModelsLogger.LogInfo(_ts, string.Format("Begin saving all children for Zoo Id {0}", ParentId));

            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return false;

            try
            {
                var da = new AnimalDA(ConnectionString);
                da.Connection = (SqlClient.SqlConnection)Connection;
                var repository = new AnimalRepository(ConnectionString);
                repository.Connection = Connection;

                foreach (ZooBase item in Children)
                {
                    // All children are saved before any link is touched. A failure stops here, with
                    // the earlier children already saved and the old links unchanged.
                    if (!repository.SaveDerived(item, SaveOptions)) { LastError = repository.LastError; return false; }
                }

                // Remove the link to the child table.
                if (!da.ManageParentChild("Zoo_Animals_AnimalDeleteChildrenFromParent",
                                             ParentId, Guid.Empty))
                {
                    LastError = "Couldnt remove children from lookup table Zoo_Animals_Animal";
                    ZooModelsLogger.LogError(_ts, "Couldnt remove children from lookup table Zoo_Animals_Animal");
                    return false;
                }

                var daZoo = new ZooDA(ConnectionString);
                daZoo.Connection = (SqlClient.SqlConnection)Connection;
            
                // The position i written to each link is the item's place in the enumeration, so the
                // stored order matches the collection. If a write fails midway, the parent keeps only
                // links 0 to i-1, because the old links were already removed.
                for (int i = 0; i < Children.Count(); i++)
                {
                    if (!daZoo.UpdateXref("Zoo_Animals_Animal",
                                    ParentId, Children.ElementAtOrDefault(i).Id, i))
                    {
                        LastError = daZoo.LastError;
                        return false;
                    }
                }
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }
            ZooModelsLogger.LogInfo(_ts, string.Format("Finished saving all children for Zoo Id {0}", ParentId));
            return true;
        }
        #endregion SaveChild Methods

        #region DeleteChild 

        /*Mapping of deleting the child datastore.*/

        /// <summary>
        /// Removes the link to the related childe objects for the Zoo.
        /// </summary>
        /// <param name="parentId">The parent id to use as a reference.</param>
        /// <param name="childId">The child id to use to delete the link to the child.</param>
        /// <param name="propertyName">The property name to retrieve the related child data for.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        public virtual bool DeleteChild(Guid ParentId, Guid ChildId, string PropertyName)
        {
            // Only "Animals" is accepted. The matching overload removes the single link between
            // ParentId and ChildId.
            switch (PropertyName)
            {
                case "Animals":
                    return Delete_Animals(ParentId, ChildId);

                default:
                    LastError = "Could not find any children with PropertyName " + PropertyName;
                    return false;
            }
        }

        /// <summary>
        /// Removes the link to all the child items.
        /// </summary>
        /// <param name="parentId">The parent id to use as a reference.</param>
        /// <param name="propertyName">The property name to determine what table to remove children from.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        public virtual bool DeleteChildren(Guid ParentId, string PropertyName)
        {
            // Only "Animals" is accepted. The matching overload removes every animal link of
            // ParentId.
            switch (PropertyName)
            {
                case "Animals":
                    return Delete_Animals(ParentId);
                default:
                    LastError = "Could not find any children with PropertyName " + PropertyName;
                    return false;
            }
        }
        

        /// <summary>
        /// Removes the link to the Animals.
        /// </summary>
        /// <param name="ParentId">The owning parent id to use to delete the children by.</param>
        /// <param name="ChildId">The child id to use to delete the link to the child.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        public bool Delete_Animals(Guid ParentId, Guid ChildId)
        {
            // Removes the one link between ParentId and ChildId in Zoo_Animals_Animal. This method
            // makes no call to delete the animal row, and it does not renumber the positions of
            // the remaining links.
            LastError = string.Empty;
            ZooModelsLogger.LogInfo(_ts, "Enter Delete_Animals");
            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return false;

            AnimalDA da = new AnimalDA(ConnectionString);
            da.Connection = (SqlClient.SqlConnection)Connection;

            try
            {
                // Remove the link to the child table by parentId and childId.
                if (!da.ManageParentChild("Zoo_Animals_AnimalDeleteChildFromParent",
                                             ParentId, ChildId))
                {
                    LastError = "Couldnt remove children from lookup table Zoo_Animals_Animal";
                    ZooModelsLogger.LogError(_ts, "Couldnt remove children from lookup table Zoo_Animals_Animal");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("{0} {1}", da.LastError, ex.ToString());
                ZooModelsLogger.LogError(_ts, da.LastError, ex);
                return false;
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            // LastError was cleared at entry and every failure path has already returned, so
            // reaching this line yields true.
            return string.IsNullOrWhiteSpace(LastError);
        }

        /// <summary>
        /// Removes the link to the Animals.
        /// </summary>
        /// <param name="ParentId">The owning parent id to use to delete the children by.</param>
        /// <returns>True if everything is kosher, else false.</returns>
        private bool Delete_Animals(Guid ParentId)
        {
            // Removes every animal link of ParentId by passing Guid.Empty as the child Id. This
            // method makes no call to delete the animal rows.
            LastError = string.Empty;
            ZooModelsLogger.LogInfo(_ts, "Enter Delete_Animals");

            var hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
                return false;

            AnimalDA da = new AnimalDA(ConnectionString);
            da.Connection = (SqlClient.SqlConnection)Connection;
            
            try
            {
                // Remove the link to the child table.
                if (!da.ManageParentChild("Zoo_Animals_AnimalDeleteChildrenFromParent", 
                                             ParentId, Guid.Empty))
                {
                    LastError = "Couldnt remove children from lookup table Zoo_Animals_Animal";
                    ZooModelsLogger.LogError(_ts, "Couldnt remove children from lookup table Zoo_Animals_Animal");
                    return false;
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("{0} {1}", da.LastError, ex.ToString());
                ZooModelsLogger.LogError(_ts, da.LastError, ex);
                return false;
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            ZooModelsLogger.LogInfo(_ts, "Exit Delete_Animals");
            // As in the single-link overload, the failure paths return early, so this line returns
            // true once the links are removed.
            return string.IsNullOrWhiteSpace(LastError);
        }

        #endregion DeleteChild
    }
}
