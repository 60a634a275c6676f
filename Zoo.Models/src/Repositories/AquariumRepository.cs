/*
 * Loads, saves and deletes Aquarium models and manages the ordered Fish list attached to each
 * aquarium through the Aquarium_Fish_Fish link table. Most operations clear LastError and call
 * StartConnection on the shared Connection. They hand that connection to an AquariumDA, FishDA or
 * FishRepository so all work runs over it, and pass the returned flag to FinishConnection in a
 * finally block. Failures are mostly reported as a false or empty result plus text in LastError
 * rather than as exceptions, so callers must read LastError. Loads reach Fish through GetChildren
 * and Get_Fish, and Save writes the aquarium row before rewriting its Fish links through
 * Save_Fish.
 */
namespace Zoo.Models.Repositories {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using DataAccess;
    using global::Zoo.Models;
    using global::Zoo.Models.Logging;
    using global::Zoo.Models.QueryProviders.Query;
    using global::Zoo.Models.QueryProviders;
    using global::Zoo.Models.Interfaces;
    using System.Data.SqlClient;
    using System.Data;

    public class AquariumRepository : ZooBaseRepository
            , IChildrenRepository
			, IVersionRepository
            {
        /// <summary>
        /// Static trace switch shared by every instance and passed to each ZooModelsLogger call;
        /// its level can be set from configuration under the name AquariumRepository.
        /// </summary>
        private static System.Diagnostics.TraceSwitch _ts = new System.Diagnostics.TraceSwitch(typeof(AquariumRepository).Name, "Aquarium repository used to load data.");

        /// <summary>
        /// An empty or whitespace connection string falls back to
        /// ZooBaseRepository.DefaultConnectionString, so passing "  " behaves the same as passing
        /// nothing.
        /// </summary>
        public AquariumRepository(String connectionString = "") {
            this.ConnectionString = connectionString;
            if (String.IsNullOrWhiteSpace(this.ConnectionString)) this.ConnectionString = ZooBaseRepository.DefaultConnectionString;
        }
       
        #region CRUD methods
            /// <summary>
            /// Loads one aquarium by Id and, by default, its Fish list; IsFullyLoaded records
            /// whether that child load succeeded.
            /// </summary>
            public override ZooBase Get(Guid Id, bool GetChildren = true) {
            ZooModelsLogger.LogInfo(_ts , "Enter Get( Guid Id )");
            this.LastError = String.Empty;
            Aquarium Model = new Aquarium();

            bool fNewConnection = StartConnection(this.Connection);
            // Without a connection, a blank Aquarium is returned rather than null, and
            // FinishConnection is not reached.
            if (this.Connection == null) return Model;

            AquariumDA da = new AquariumDA(this.ConnectionString);
            da.Connection = this.Connection;

            try {
                // This return is inside the try, so the finally below still clears Changes and
                // finishes the connection for an empty Id.
                if (Id == Guid.Empty) return Model;

                Model = da.Get(Id);
                if (GetChildren)
                {
                    // GetChildren returns false when Get_Fish left text in LastError, so a partial
                    // load is marked as not fully loaded.
                    Model.IsFullyLoaded = this.GetChildren(Model);
                    }
                    else
                    {
                    Model.IsFullyLoaded = false;
                }

            } catch (Exception ex) {
                ZooModelsLogger.LogError(_ts, "Error during Get( Id )", ex);
                // The data-access error text is joined with the full exception, so LastError
                // carries both layers of the failure.
                this.LastError = da.LastError + " - " + ex.ToString();
            } finally
            {
                ZooModelsLogger.LogInfo(_ts , "Exit Get( Guid Id )");
                // Clearing Changes here means a freshly loaded model starts with no pending edits,
                // even after an error.
                Model.Changes.Clear();
                FinishConnection(fNewConnection);
            }

            return Model;
        }

        /// <summary>
        /// Returns every aquarium whose named field matches the value, without loading children.
        /// </summary>
        public override List<ZooBase> Get(String FieldName, String FieldValue) {
            ZooModelsLogger.LogInfo(_ts, "Enter Get( string FieldName, string FieldValue )");
            this.LastError = String.Empty;
            List<ZooBase> Models = new List<ZooBase>();

             bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return Models;

            AquariumDA da = new AquariumDA(this.ConnectionString);
            da.Connection = this.Connection;

            try {
                // A missing name or value is rejected before any query, and the result is an empty
                // list with LastError set.
                if (String.IsNullOrEmpty(FieldName)) {
                    this.LastError = "A field name was not supplied.  Please enter a name and retry.";
                    ZooModelsLogger.LogError(_ts, "Error Getting by Field - " + this.LastError);
                    return new List<ZooBase>();
                }

                if (String.IsNullOrEmpty(FieldValue)) {
                    this.LastError = "A field value was not supplied.  Please enter a value and retry.";
                    ZooModelsLogger.LogError(_ts, "Error Getting by Field - " + this.LastError);
                    return new List<ZooBase>();
                }

                Models.AddRange(da.Get(FieldName, FieldValue));
                // Results are marked not fully loaded because their Fish lists were never read;
                // Save skips child links for such models.
                Models.ForEach(x => { x.IsFullyLoaded = false; x.Changes.Clear(); });

            } catch (Exception ex) {
                ZooModelsLogger.LogError(_ts, "Error during Get( FieldName, FieldValue )", ex);
                this.LastError = da.LastError + " - " + ex.ToString();
            }
            finally {
                FinishConnection(fNewConnection);
                ZooModelsLogger.LogInfo(_ts, "Exit Get( string FieldName, string FieldValue )");
            }

                return Models;
        }

        public override List<ZooBase> GetAll() {
            this.LastError = String.Empty;
            List<ZooBase> Models = new List<ZooBase>();

            bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return Models;

            // The object is declared before the try so the catch can still read it; the
            // null-conditional covers a constructor that throws.
            AquariumDA da = null;

            try {
                da = new AquariumDA(this.ConnectionString);
                da.Connection = this.Connection;
                
                // Each model is flagged as partly loaded and has its change list emptied before it
                // is returned.
                foreach (Aquarium Model in da.GetAll()) {
                    Model.IsFullyLoaded = false;
                    Model.Changes.Clear();
                    Models.Add(Model);
                }

            } catch (Exception ex) {
                this.LastError = String.Format("{0} {1}", da?.LastError, ex.ToString());
                ZooModelsLogger.LogError(_ts, "Error during GetAll(). " + this.LastError);
            } finally {
                FinishConnection(fNewConnection);
            }

            return Models;
        }

        /// <summary>
        /// Builds a query object over an AquariumProvider; unlike the other methods, it does not
        /// start a connection or assign Connection to the data-access object.
        /// </summary>
        public ZooModelsQuery<Aquarium> QueryAll() {
            AquariumDA da = new AquariumDA(this.ConnectionString);
            return new ZooModelsQuery<Aquarium>(new AquariumProvider(da));
        }

        /// <summary>
        /// Returns the stored versions of one aquarium; an empty id yields an empty list before any
        /// connection is started.
        /// </summary>
        public override List<ZooBase> GetAllVersions(Guid id) {
            List<ZooBase> Models = new List<ZooBase>();

            AquariumDA da = null;
            
            if (id == Guid.Empty) return Models;

            bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return Models;

            try {
                da = new AquariumDA(this.ConnectionString);
                da.Connection = this.Connection;

                // Unlike GetAll, these models keep whatever Changes the data layer gave them.
                foreach (Aquarium Model in da.GetAllVersions(id)) {
                    Model.IsFullyLoaded = false;
                    Models.Add(Model);
                }

            } catch (Exception ex) {
                this.LastError = String.Format("{0} {1}", da?.LastError, ex.ToString());
                ZooModelsLogger.LogError(_ts, "Error during GetAll(). " + this.LastError);
            } finally {
                FinishConnection(fNewConnection);
            }

            return Models;
        }

        /// <summary>
        /// Fills the Fish collection of an Aquarium and marks it fully loaded; returns false,
        /// leaving the model not marked, if Get_Fish reported an error.
        /// </summary>
        public override bool GetChildren(ZooBase model, bool GetChildren = true) {
            this.LastError = String.Empty;
			bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return false;
            
            Aquarium Model = model as Aquarium;

            

           // Get_Fish returns the base type, so items are cast to Fish and wrapped in a new
           // observable collection that replaces any earlier list.
           Model.Fish = new ObservableCollection<Fish>(this.Get_Fish(Model.Id, GetChildren).Cast<Fish>().ToList());
            

            // LastError was cleared on entry, so any text here came from Get_Fish, which reports
            // failure only through LastError.
            if(!String.IsNullOrEmpty(LastError)){FinishConnection(fNewConnection); return false;}

            //Clear the changes for the children again
             Model.Changes.Where(i => i.Key == "Fish").ToList().ForEach(c => Model.Changes.Remove(c));

            
            // Setting IsFullyLoaded is what later lets Save rewrite the Fish links for this model.
            Model.IsFullyLoaded = true;

            FinishConnection(fNewConnection);
            return true;
        }

        

        /// <summary>
        /// Returns true when the data layer finds a row with the given field value. A false result
        /// is also returned on bad input or an exception, so only LastError tells a miss from a
        /// failure.
        /// </summary>
        public override bool Exists(String FieldName, String FieldValue) {
            ZooModelsLogger.LogInfo(_ts , "Enter Exists( string FieldName, string FieldValue )");
            this.LastError = String.Empty;
            bool fFound = false;

            bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return false;

            AquariumDA da = new AquariumDA(this.ConnectionString);
            da.Connection = this.Connection;

            try {
                if (String.IsNullOrEmpty(FieldName)) {
                    this.LastError = "A field name was not supplied for the existence check.  Please enter a name and retry.";
                    ZooModelsLogger.LogError(_ts, "Error checking existence - " + this.LastError);
                    return false;
                }
                if (String.IsNullOrEmpty(FieldValue)) {
                    this.LastError = "A field value was not supplied for the existence check.  Please enter a value and retry.";
                    ZooModelsLogger.LogError(_ts, "Error checking existence - " + this.LastError);
                    return false;
                }

                fFound = da.Exists(FieldName, FieldValue);
                ZooModelsLogger.LogInfo(_ts , "Exit Exists( string FieldName, string FieldValue )");
            } catch (Exception ex) {
                ZooModelsLogger.LogError(_ts, "Error during Exists( FieldName, FieldValue )", ex);
                this.LastError = da.LastError + " - " + ex.ToString();
            } finally {
                FinishConnection(fNewConnection);
            }

            return fFound;
        }

        /// <summary>
        /// Deletes one aquarium row; links to Fish are not touched here, as they are removed
        /// through DeleteChildren.
        /// </summary>
        public override bool Delete(Guid Id) {
            ZooModelsLogger.LogInfo(_ts , "Enter Delete( Guid Id )");
            this.LastError = String.Empty;
            bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return false;

            AquariumDA da = new AquariumDA(this.ConnectionString);
            da.Connection = this.Connection;

            try {
                // A false result from the data layer carries its reason in da.LastError, which is
                // copied into the message.
                if (!da.Delete(Id)) {
                    ZooModelsLogger.LogVerbose(_ts, "Error deleting Aquarium Id " + Id.ToString() + ".  Error: " + da.LastError );
                    this.LastError = "Error deleting Aquarium Id " + Id.ToString() + ".  Error: " + da.LastError;
                    return false;
                }
            } catch (Exception ex) {
                // Only ex.Message is kept here, unlike the Get methods, which store the full
                // exception text.
                ZooModelsLogger.LogVerbose(_ts, "Error deleting Aquarium Id " + Id.ToString() + ".  Error: " + ex.Message );
                this.LastError = "Error deleting Aquarium Id " + Id.ToString() + ".  Error: " + ex.Message;
                return false;
            } finally {
                FinishConnection(fNewConnection);
            }

            ZooModelsLogger.LogInfo(_ts, "Exiting Delete( Guid Id )");

            return true;
        }

         /// <summary>
         /// Removes every Fish link for the parent through DeleteChildren(ParentId, "Fish"), then
         /// replaces LastError with a fixed message on failure.
         /// </summary>
         public override bool DeleteChildren(Guid ParentId){
                        
			if(!DeleteChildren(ParentId, "Fish"))
            {
                this.LastError = "Couldn't remove Fishs from AquariumFishs table.";
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Deletes ids in list order and stops at the first failure; ids before it stay deleted, so
        /// [a, b, c] with b failing leaves a gone and c untouched.
        /// </summary>
        public override bool Delete(List<Guid> Ids) {
            if (Ids.Count == 0) {
                return true;
            }

            foreach (Guid Id in Ids) {
                if (!this.Delete(Id)) {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Writes the aquarium row when it is dirty or when an option other than Dirty is passed,
        /// then rewrites its Fish links when the model was fully loaded.
        /// </summary>
        public override bool Save(ZooBase model, SaveOptions SaveOptions = SaveOptions.Dirty) {
            this.LastError = String.Empty;

            ZooModelsLogger.LogInfo(_ts, "Enter Save");

            Aquarium Model = model as Aquarium;
            // A model of another type is refused with a message naming its actual type.
            if (Model == null) {
                this.LastError = "The model passed in, was a '" + model.GetType().Name + "', please call the correct Repository save method.";
                ZooModelsLogger.LogVerbose(_ts, "Aquarium::Save - Error: " + this.LastError + ".");
                return false;
            }

            bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return false;

            try {
                AquariumDA da = new AquariumDA(this.ConnectionString);
                da.Connection = this.Connection;

                try {
                    // With the Dirty option and a clean model, the row write is skipped, but the
                    // child section below still runs.
                    if (Model.IsDirty || SaveOptions != SaveOptions.Dirty) {
                        if (!da.Save(Model)) {
                            this.LastError = da.LastError;
                            return false;
                        }
                    }
                } catch (Exception ex) {
                    this.LastError = ex.ToString();
                    return false;
                }

                // An empty Id here means there is no parent key to link children to, so the child
                // section is skipped and success is reported.
                if (Model.Id == Guid.Empty) {
                    ZooModelsLogger.LogInfo(_ts, "Exit Save");
                    return true;
                }

                #region Child Saves

               // Children are saved only for fully loaded models, because Save_Fish deletes all
               // existing links before re-adding those in Model.Fish; saving a model loaded
               // without children would otherwise erase its links.
               if (Model.IsFullyLoaded && (SaveOptions == SaveOptions.All || SaveOptions == SaveOptions.Dirty))
						{
							ZooModelsLogger.LogVerbose(_ts, "Save Fish data.");
						
							//Always save derived types because lists can have mix of data in them.
							if(!this.Save_Fish(Model.Id, Model.Fish, SaveOptions)) return false;
						
					}

               #endregion


                ZooModelsLogger.LogInfo(_ts, "Exit Save");
            
                // Changes are cleared only on this full-success path; every early false return
                // leaves them in place.
                Model.Changes.Clear();
            } finally {
                FinishConnection(fNewConnection);
            }
            
            return true;

        }

        #endregion

        #region Child Methods

        

        /// <summary>
        /// Dispatches a child load by property name; a null name is treated as "", and any unknown
        /// name sets LastError and returns an empty collection.
        /// </summary>
        public virtual ObservableCollection<ZooBase> GetChildren(Guid ParentId, string PropertyName, bool GetChildren = true){
            
            switch (PropertyName ?? "")
            {
                case "Fish":
                    return Get_Fish(ParentId, GetChildren);
                default:
                    LastError = "Could not find any children with PropertyName " + PropertyName;
                    return new ObservableCollection<ZooBase>();
            }	
		}

		
        /// <summary>
        /// Loads the Fish linked to an aquarium. Link rows are read from Aquarium_Fish_Fish, then
        /// each fish is loaded through FishRepository.GetDerived, so it comes back as its stored
        /// subtype.
        /// </summary>
        private ObservableCollection<ZooBase> Get_Fish(Guid ParentId, bool GetChildren = true) {
            
			ObservableCollection<ZooBase> Models = new ObservableCollection<ZooBase>();
            ZooModelsLogger.LogInfo(_ts, "Enter Get_Fish");
            

            bool fNewConnection = StartConnection(this.Connection);
            
            try {
                // An empty ParentId is reported through LastError instead of an exception, which
                // makes GetChildren return false.
                if (ParentId == Guid.Empty) {
                    this.LastError = "Get_Fish Failed:: ParentId was not supplied.";
                    ZooModelsLogger.LogError(_ts, this.LastError);
                    return Models;
                }

                ZooModelsLogger.LogVerbose(_ts, "Query FishRepository by fish Id");

                

                List<Fish> Fishs = new List<Fish>();
                ZooModelsLogger.LogVerbose(_ts, "Loop through and load fish children");

                FishDA dar = new FishDA(this.ConnectionString);
                dar.Connection = this.Connection;

                FishRepository FishRepo = new FishRepository(this.ConnectionString);
                FishRepo.Connection = this.Connection;

                // Each link row supplies the child Id and its ModelType, which GetDerived needs to
                // build the right subtype; list order follows the order these rows are returned.
                List<Fish> Xrefs = dar.GetByParentId(ParentId, "Aquarium_Fish_Fish");

                foreach(Fish Xref in Xrefs)
                {
                   Fishs.Add(FishRepo.GetDerived(Xref.Id, Xref.ModelType, GetChildren) as Fish);
                }

                ZooModelsLogger.LogVerbose(_ts, "Create an observable collection from the list of Fishs");
                Models = new ObservableCollection<ZooBase>(Fishs);

            } catch (Exception ex) {
                // The exception is caught and stored in LastError, so callers see an empty or
                // partial collection plus the error text.
                ZooModelsLogger.LogError(_ts, $"Error loading Fish for Fish Id = {ParentId}", ex);
                this.LastError = $"Error loading Fish for Fish Id = {ParentId}. Exception {ex.ToString()}";
            }
            finally
            {
                FinishConnection(fNewConnection);
            }

            ZooModelsLogger.LogInfo(_ts, "Exit Get_Fish");
            
            return Models;
		}


        /// <summary>
        /// Dispatches the save of a single child by property name; unknown names set LastError and
        /// return false.
        /// </summary>
        public virtual bool SaveChild(Guid ParentId, ZooBase Child, string PropertyName, int Index = -1, SaveOptions SaveOptions = SaveOptions.Dirty){
                        
            switch (PropertyName ?? "")
            {
                case "Fish":
                    return Save_Fish(ParentId, Child, Index, SaveOptions);
                    default:
                    LastError = "Could not find any children with PropertyName " + PropertyName;
                    return false;
            }  	

        }

        /// <summary>
        /// Dispatches the save of a whole child list by property name; unknown names set LastError
        /// and return false.
        /// </summary>
        public virtual bool SaveChildren(Guid ParentId, IEnumerable<ZooBase> Children, string PropertyName, SaveOptions SaveOptions = SaveOptions.Dirty){
            switch (PropertyName ?? "")
            {
                
                case "Fish":
                    return Save_Fish(ParentId, Children, SaveOptions);
                default:
                    LastError = "Could not find any children with PropertyName " + PropertyName;
                    return false;
            }  
        }

        /// <summary>
        /// Saves one fish through FishRepository.SaveDerived, then records its link to the parent
        /// at the given Index; Index is passed on to UpdateXref as given, including the default of
        /// -1.
        /// </summary>
        public bool Save_Fish(Guid ParentId, ZooBase Child, int Index = -1, SaveOptions SaveOptions = SaveOptions.Dirty) {
            this.LastError = String.Empty;

            ZooModelsLogger.LogInfo(_ts, "Enter Save_Aquarium_Fish");

            bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return false;
            
            try {
                AquariumDA da = new AquariumDA(this.ConnectionString);
                da.Connection = this.Connection;

                FishRepository FishRepo = new FishRepository(this.ConnectionString);
                FishRepo.Connection = this.Connection;
            
                // The fish row is written before its link so the link refers to a saved child; if
                // the save fails, no link is changed.
                if (!FishRepo.SaveDerived(Child, SaveOptions)) {
                    this.LastError = FishRepo.LastError;
                    return false;
                }
            
                if (!da.UpdateXref("Aquarium_Fish_Fish", ParentId, Child.Id, Index)) {
                    this.LastError = da.LastError;
                    return false;
                }
            } finally {
                FinishConnection(fNewConnection);
            }

            ZooModelsLogger.LogInfo(_ts, $"Finished saving all children for Aquarium Id {ParentId}");
            ZooModelsLogger.LogInfo(_ts, "Exit Save_Aquarium_Fish");

            return true;
        }
        
		/// <summary>
		/// Saves every child, then replaces all of the parent's links with one link per child in
		/// list order. An empty ParentId returns true at once, without saving anything or clearing
		/// LastError.
		/// </summary>
		private bool Save_Fish(Guid ParentId, IEnumerable<ZooBase> Children, SaveOptions SaveOptions = SaveOptions.Dirty) {
            if (ParentId == Guid.Empty) return true;
            this.LastError = String.Empty;

            ZooModelsLogger.LogInfo(_ts, $"Begin saving all children for Aquarium Id {ParentId}");

            bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return false;
            
            try {
                FishDA dar = new FishDA(this.ConnectionString);
                dar.Connection = this.Connection;

                FishRepository FishRepo = new FishRepository(this.ConnectionString);
                FishRepo.Connection = this.Connection;

                // All child rows are saved first; a failure here returns before any link is
                // removed.
                foreach (ZooBase model in Children) {
                    if (!FishRepo.SaveDerived(model, SaveOptions)) {
                        this.LastError = FishRepo.LastError;
                        return false;
                    }

                }

                // Removing every existing link first means a fish dropped from the list loses its
                // link, while its own row is left as it is.
                if (!dar.ManageParentChild("Aquarium_Fish_FishDeleteChildrenFromParent", ParentId, Guid.Empty))
				{
					this.LastError = "Couldnt remove children from lookup table Aquarium_Fish_Fish";
                    ZooModelsLogger.LogError(_ts, "Couldnt remove children from lookup table Aquarium_Fish_Fish");
					return false;
				}

				AquariumDA da = new AquariumDA(this.ConnectionString);
                da.Connection = this.Connection;
            
                // The position in the list becomes the link index, so children [A, B, C] are
                // linked as A at 0, B at 1 and C at 2.
                for(int i = 0; i < Children.Count(); i++)
                {
                    if (!da.UpdateXref("Aquarium_Fish_Fish", ParentId, Children.ElementAtOrDefault(i).Id, i)) {
                        this.LastError = da.LastError;
                        return false;
                    }
                }
            } finally {
                FinishConnection(fNewConnection);
            }
            
            ZooModelsLogger.LogInfo(_ts, $"Finished saving all children for Aquarium Id {ParentId}");
            
            return true;

        }

        /// <summary>
        /// Dispatches the removal of one child link by property name; unknown names set LastError
        /// and return false.
        /// </summary>
        public virtual bool DeleteChild(Guid ParentId, Guid ChildId, string PropertyName){

            
			switch(PropertyName ?? "")
			{
				
				case "Fish":
                    return this.Delete_Fish(ParentId, ChildId);
				default:
				LastError = "Could not find any children with PropertyName " + PropertyName;
                return false;
			}

		}	

        /// <summary>
        /// Dispatches the removal of all child links by property name; DeleteChildren(Guid) calls
        /// this with "Fish".
        /// </summary>
        public virtual bool DeleteChildren(Guid ParentId, string PropertyName) {


            switch (PropertyName ?? "")
            {
                
                case "Fish":
                    return this.Delete_Fish(ParentId);
                default:
                    LastError = "Could not find any children with PropertyName " + PropertyName;
                    return false;
            }
        }

        /// <summary>
        /// Removes the single link between a parent and one fish; the fish row itself is not
        /// deleted by this call.
        /// </summary>
        public bool Delete_Fish(Guid ParentId, Guid ChildId) {
            this.LastError = String.Empty;
            ZooModelsLogger.LogInfo(_ts, "Enter Delete_Fish");

            bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return false;
            
            FishDA da = new FishDA(this.ConnectionString);
            da.Connection = this.Connection;

            try {
                if (!da.ManageParentChild("Aquarium_Fish_FishDeleteChildFromParent", ParentId, ChildId))
				{
					this.LastError = "Couldnt remove children from lookup table Aquarium_Fish_Fish";
					ZooModelsLogger.LogError(_ts, "Couldnt remove children from lookup table Aquarium_Fish_Fish");
					return false;
				}


            } catch (Exception ex) {
                this.LastError = $"{da.LastError} {ex.ToString()}";
                // The log receives only the data-access text with the exception, while LastError
                // also includes the exception's full text.
                ZooModelsLogger.LogError(_ts, da.LastError, ex);
                return false;
            }
            finally
            {
                FinishConnection(fNewConnection);
            }

            // LastError was reset on entry and every failure returns earlier, so reaching this
            // line yields true.
            return String.IsNullOrWhiteSpace(this.LastError);

        }

        /// <summary>
        /// Removes every Fish link for the parent; Guid.Empty is passed as the child id because the
        /// delete-all command does not target a single child.
        /// </summary>
        private bool Delete_Fish(Guid ParentId) {
            this.LastError = String.Empty;
            ZooModelsLogger.LogInfo(_ts, "Enter Delete_Fish");

            bool fNewConnection = StartConnection(this.Connection);
            if (this.Connection == null) return false;
            
            FishDA da = new FishDA(this.ConnectionString);
            da.Connection = this.Connection;

            try {
                if (!da.ManageParentChild("Aquarium_Fish_FishDeleteChildrenFromParent", ParentId, Guid.Empty))
				{
					this.LastError = "Couldnt remove children from lookup table Aquarium_Fish_Fish";
					ZooModelsLogger.LogError(_ts, "Couldnt remove children from lookup table Aquarium_Fish_Fish");
					return false;
				}


            } catch (Exception ex) {
                this.LastError = $"{da.LastError} {ex.ToString()}";
                ZooModelsLogger.LogError(_ts, da.LastError, ex);
                return false;
            }
            finally
            {
                FinishConnection(fNewConnection);
            }

            ZooModelsLogger.LogInfo(_ts, "Exit Delete_Fish");
            // As in the single-child version, no failure branch reaches this line, so it returns
            // true here.
            return String.IsNullOrWhiteSpace(this.LastError);

        }

        #endregion
    }
}
