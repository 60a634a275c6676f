/*
 * Loads, queries, saves and deletes Mammal records through a MammalDA data-access object, on top
 * of AnimalRepository. Most data methods get the shared Connection from StartConnection, give it
 * to a new MammalDA and pass the flag from StartConnection to FinishConnection when they finish.
 * Failures are logged and stored in LastError, and the method returns an empty or false result
 * instead of throwing. Saves and deletes follow an inheritance chain keyed by ModelType: values
 * other than "Mammal" are sent to the repository that ZooModelsSQLServerFactory returns for that
 * type. Get and GetAll clear each loaded object's Changes so it starts with no recorded edits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zoo.Models;
using Zoo.Models.DataAccess;
using Zoo.Models.Interfaces;
using Zoo.Models.Logging;
using Zoo.Models.QueryProviders;
using Zoo.Models.QueryProviders.Query;

namespace Zoo.Models.Repositories
{
    /// <summary>
    /// Also implements IVersionRepository, whose history lookup is served by GetAllVersions.
    /// </summary>
    public class MammalRepository : AnimalRepository, IVersionRepository
    {
        /// <summary>
        /// Static switch named after the class. Every _ts-based LogInfo and LogError call in this
        /// class passes it to the logger.
        /// </summary>
        private static TraceSwitch _ts = new TraceSwitch(typeof(MammalRepository).Name, "Mammal repository used to load data.");

        /// <summary>
        /// The base constructor always gets an empty string, and the real value is assigned
        /// afterwards. An empty or whitespace argument falls back to
        /// ZooBaseRepository.DefaultConnectionString, so new MammalRepository() and new
        /// MammalRepository("  ") both use the default.
        /// </summary>
        public MammalRepository(string connectionString = "")
            : base("")
        {
            ConnectionString = connectionString;
            if (string.IsNullOrWhiteSpace(ConnectionString)) ConnectionString = ZooBaseRepository.DefaultConnectionString;
        }

        #region IZooModelsRepository Members

        /// <summary>
        /// Returns a Mammal for every input, never null. With no connection or an empty Id the
        /// caller gets a blank new Mammal, and a failed load also returns a blank Mammal with
        /// LastError set.
        /// </summary>
        public  override ZooBase Get(System.Guid Id, bool GetChildren = true)
        {
            ZooModelsLogger.LogInfo(_ts, "Enter Get( Guid Id )");
            LastError = string.Empty;

            var mammal = new Mammal();

            // The flag returned here is handed to FinishConnection in the finally block.
            bool hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
            {
                return mammal;
            }

            var mammalDataAccess = new MammalDA(ConnectionString)
            {
                Connection = Connection,
            };

            try
            {
                // This check sits inside try so the finally block still clears Changes and
                // finishes the connection for an empty Id.
                if (Id == System.Guid.Empty) return mammal;

                mammal = mammalDataAccess.Get(Id);
            }
            catch (System.Exception ex)
            {
                ZooModelsLogger.LogError(_ts, "Error during Get( Id )", ex);
                // Joins the data-access error and the full exception text with " - ". Because
                // mammal was not reassigned, the caller gets the blank instance.
                LastError = mammalDataAccess.LastError + " - " + ex.ToString();
            }
            finally
            {
                // Runs on success, on an empty Id and on failure, so the returned object never
                // carries pending changes from loading.
                mammal.Changes.Clear();
                FinishConnection(hasToEndConnection);
            }

            ZooModelsLogger.LogInfo(_ts, "Exit Get( Guid Id )");
            return mammal;
        }

        /// <summary>
        /// Returns all mammals whose FieldName matches FieldValue. A missing name or value produces
        /// an empty list with LastError set, not an exception.
        /// </summary>
        public override List<ZooBase> Get(string FieldName, string FieldValue)
        {
            ZooModelsLogger.LogInfo(_ts, "Enter Get( string FieldName, string FieldValue )");
            LastError = string.Empty;
            var MammalCollection = new List<ZooBase>();

            bool hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
            {
                return MammalCollection;
            }

            var mammalDataAccess = new MammalDA(ConnectionString)
            {
                Connection = Connection,
            };


            try
            {
                // Validation happens after the connection is started, inside try, so the finally
                // block still finishes the connection on these early returns.
                if (string.IsNullOrEmpty(FieldName))
                {
                    LastError = "A field name was not supplied.  Please enter a name and retry.";
                    ZooModelsLogger.LogError(_ts, "Error Getting by Field - " + LastError);
                    return new List<ZooBase>();
                }

                if (string.IsNullOrEmpty(FieldValue))
                {
                    LastError = "A field value was not supplied.  Please enter a value and retry.";
                    ZooModelsLogger.LogError(_ts, "Error Getting by Field - " + LastError);
                    return new List<ZooBase>();
                }

                // Results from MammalDA are copied into the list as they come, without clearing
                // Changes.
                MammalCollection.AddRange(mammalDataAccess.Get(FieldName, FieldValue));
            }
            catch (System.Exception ex)
            {
                ZooModelsLogger.LogError(_ts, "Error during Get( FieldName, FieldValue )", ex);
                LastError = mammalDataAccess.LastError + " - " + ex.ToString();
            }
            finally
            {
                FinishConnection(hasToEndConnection);
                ZooModelsLogger.LogInfo(_ts, "Exit Get( string FieldName, string FieldValue )");
            }

            return MammalCollection;
        }

        /// <summary>
        /// Loads every mammal and clears each one's Changes. On failure the list keeps the items
        /// added before the exception.
        /// </summary>
        public override List<ZooBase> GetAll()
        {
            LastError = string.Empty;
            var MammalCollection = new List<ZooBase>();

            bool hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
            {
                return MammalCollection;
            }

            // Declared outside try so the catch block can read its LastError. If the constructor
            // itself throws, the value stays null.
            MammalDA mammalDataAccess = null;
            try
            {
                mammalDataAccess = new MammalDA(ConnectionString)
                {
                    Connection = Connection,
                };

                foreach (Mammal mammal in mammalDataAccess.GetAll())
                {
                    mammal.Changes.Clear();
                    MammalCollection.Add(mammal);
                }
            }
            catch (System.Exception ex)
            {
                // Uses a null-conditional read, so a null data-access object gives an empty first
                // part. For example, the result is " System.Exception: ..." when only the
                // exception text exists.
                LastError = string.Format("{0} {1}", mammalDataAccess?.LastError, ex.ToString());
                ZooModelsLogger.LogError(_ts, "Error during GetAll(). " + LastError);
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            return MammalCollection;
        }

        /// <summary>
        /// Builds a query over mammals through MammalProvider. Unlike the other methods, it starts
        /// no connection and assigns no Connection to the MammalDA.
        /// </summary>
        public ZooModelsQuery<Mammal> QueryAll()
        {
            var mammalDataAccess = new MammalDA(ConnectionString);

            return new ZooModelsQuery<Mammal>(
                new MammalProvider(mammalDataAccess)
                );
        }

        /// <summary>
        /// Returns every stored version of the mammal with the given id as separate objects,
        /// without clearing their Changes.
        /// </summary>
        public override List<ZooBase> GetAllVersions(System.Guid id)
        {
            var MammalCollection = new List<ZooBase>();

            bool hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
            {
                return MammalCollection;
            }

            var mammalDataAccess = new MammalDA(ConnectionString)
            {
                Connection = Connection,
            };

            // This check is outside try/finally, so the connection is finished explicitly before
            // the empty list is returned.
            if (id == Guid.Empty)
            {
                FinishConnection(hasToEndConnection);
                return MammalCollection;
            }

            try
            {
                foreach (Mammal mammal in mammalDataAccess.GetAllVersions(id))
                {
                    MammalCollection.Add(mammal);
                }
            }
            catch (System.Exception ex)
            {
                // Same "{0} {1}" format as GetAll. The log text also names GetAll.
                LastError = string.Format("{0} {1}", mammalDataAccess.LastError, ex.ToString());
                ZooModelsLogger.LogError(_ts, "Error during GetAll(). " + LastError);
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            return MammalCollection;
        }

        /// <summary>
        /// Returns false for a missing connection, a missing argument, no match or an exception.
        /// Callers can tell these apart only through LastError, which is empty only for a real "not
        /// found".
        /// </summary>
        public override bool Exists(string FieldName, string FieldValue)
        {
            ZooModelsLogger.LogInfo(_ts, "Enter Exists( string FieldName, string FieldValue )");
            LastError = string.Empty;
            var exists = false;

            bool hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
            {
                return false;
            }

            var mammalDataAccess = new MammalDA(ConnectionString)
            {
                Connection = Connection,
            };

            try
            {
                if (string.IsNullOrEmpty(FieldName))
                {
                    LastError = "A field name was not supplied for the existence check.  Please enter a name and retry.";
                    ZooModelsLogger.LogError(_ts, "Error checking existence - " + LastError);
                    return false;
                }
                else if (string.IsNullOrEmpty(FieldValue))
                {
                    LastError = "A field value was not supplied for the existence check.  Please enter a value and retry.";
                    ZooModelsLogger.LogError(_ts, "Error checking existence - " + LastError);
                    return false;
                }

                // The exit log line is written only on this successful path.
                exists = mammalDataAccess.Exists(FieldName, FieldValue);
                ZooModelsLogger.LogInfo(_ts, "Exit Exists( string FieldName, string FieldValue )");
            }
            catch (System.Exception ex)
            {
                ZooModelsLogger.LogError(_ts, "Error during Exists( FieldName, FieldValue )", ex);
                LastError = mammalDataAccess.LastError + " - " + ex.ToString();
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            return exists;
        }

        /// <summary>
        /// Deletes a mammal and, when it is stored as a more specific type, that type's data too.
        /// An empty Id counts as success with nothing deleted.
        /// </summary>
        public override bool Delete(System.Guid Id)
        {
            LastError = string.Empty;

            if (Id == System.Guid.Empty) return true;

            //+++ Get the Model type of hte object with this Id
            var repo = new AnimalRepository(ConnectionString);
            // Loads only the base animal record (GetChildren false) to learn its stored ModelType,
            // which decides the delete route.
            var model = repo.Get(Id, false) as Animal;
            // Failure is detected through repo.LastError, not through a null result.
            if (!string.IsNullOrWhiteSpace(repo.LastError))
            {
                LastError = "Error deleteing. Could not get base derived object. Error: " + repo.LastError;
                ZooModelsLogger.LogError(_ts, LastError);
                return false;
            }
            //--- Get the Model type of hte object with this Id


            //+++ If the item isn't actually a mammal, we need to delete the inherited Mammal data
            if (model.ModelType != "Mammal")
            {
                // For a subtype such as a ModelType of "Dog", the factory repository for that type
                // runs its DeleteDerived before this repository's DeleteDerived removes the
                // mammal-level rows.
                var derivedRepo = ZooModelsSQLServerFactory.GetRepository(model.ModelType, ConnectionString) as AnimalRepository;
                if (!derivedRepo.DeleteDerived(Id, model.ModelType))
                {
                    LastError = derivedRepo.LastError;
                    ZooModelsLogger.LogError(_ts, LastError);
                    return false;
                }
            }
            //--- If the item isn't actually a mammal, we need to delete the inherited Mammal data

            if (!DeleteDerived(Id, model.ModelType))
            {
                ZooModelsLogger.LogError(_ts, LastError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a load to the repository for ModelType. "Mammal" is served by this class's Get,
        /// any other non-empty type by the factory's repository for it, and an empty type gets a
        /// blank ZooBase with LastError set.
        /// </summary>
        public override ZooBase GetDerived(System.Guid Id, string ModelType, bool GetChildren = true)
        {
            if (string.IsNullOrEmpty(ModelType))
            {
                LastError = nameof(MammalRepository) + " - " + nameof(GetDerived) + " Error:: ModelType was not supplied";
                ZooModelsLogger.LogError(LastError);
                return new ZooBase();
            }

            if (ModelType == "Mammal")
            {
                return Get(Id, GetChildren);
            }

            // The factory repository's Get runs with its own ConnectionString, outside this
            // repository's connection handling.
            return ZooModelsSQLServerFactory.GetRepository(ModelType, ConnectionString).Get(Id, GetChildren);
        }

        /// <summary>
        /// Removes the mammal-level rows for Id. A non-"Mammal" ModelType first has the factory
        /// repository for that type run its Delete. Returns true for an empty Id.
        /// </summary>
        public override bool DeleteDerived(System.Guid Id, string ModelType)
        {
            LastError = string.Empty;

            if (Id == System.Guid.Empty) return true;

            //+++ If the inheriting aggregate exists, delete it's base aggregate.  
            //  This is where the inheritance chain will eventually reach the top, if we have a deeper chain
            if (ModelType != "Mammal")
            {
                var animalRepo = ZooModelsSQLServerFactory.GetRepository(ModelType, ConnectionString) as AnimalRepository;
                if (!animalRepo.Delete(Id))
                {
                    LastError = animalRepo.LastError;
                    ZooModelsLogger.LogError(_ts, LastError);
                    return false;
                }
            }
            //--- If the inheriting aggregate exists, delete it's base aggregate.  


            bool hasToEndConnection = StartConnection(Connection);

            if (Connection == null)
            {
                return false;
            }

            // try/finally without catch: exceptions from MammalDA still finish the connection and
            // then reach the caller.
            try
            {
                var mammalDataAccess = new MammalDA(ConnectionString)
                {
                    Connection = Connection,
                };

                if (!mammalDataAccess.Delete(Id))
                {
                    LastError = mammalDataAccess.LastError;
                    ZooModelsLogger.LogError(_ts, LastError);
                    return false;
                }
            }
            finally
            {
                FinishConnection(hasToEndConnection);
            }

            return true;
        }

        /// <summary>
        /// Sends a save by the model's ModelType. "Mammal" uses this class's Save. Any other type
        /// uses the factory repository, but only if its class name is exactly ModelType +
        /// "Repository", so "Dog" must yield a DogRepository.
        /// </summary>
        public override bool SaveDerived(ZooBase Model, SaveOptions SaveOptions = SaveOptions.Dirty)
        {
            ZooModelsLogger.LogVerbose(nameof(MammalRepository) + "::" + nameof(SaveDerived) + " - Entering Method");

            try
            {
                var mammal = Model as Mammal;

                // Rejects non-Mammal models and a blank ModelType before any repository lookup.
                if (mammal == null || string.IsNullOrWhiteSpace(mammal.ModelType))
                {
                    string message = nameof(MammalRepository) + "::" + nameof(SaveDerived) + " - " + "Failed: " + "Model isn't a " + nameof(Mammal) + " or " + nameof(mammal.ModelType) + " isn't set.";
                    ZooModelsLogger.LogError(message);
                    LastError = message;
                    return false;
                }

                // nameof(Mammal) is the literal "Mammal", the same value the other methods compare
                // against.
                if (mammal.ModelType == nameof(Mammal))
                {
                    if (!Save(mammal, SaveOptions))
                    {
                        string message = nameof(MammalRepository) + "::" + nameof(SaveDerived) + " - " + "Failed: " + "Couldn't save '" + mammal.Name + "' - " + LastError + ".";
                        ZooModelsLogger.LogError(message);
                        LastError = message;
                        return false;
                    }

                    return true;
                }
                else
                {
                    var repo = ZooModelsSQLServerFactory.GetRepository(mammal.ModelType, ConnectionString);

                    // Checks the runtime type name so a fallback or mismatched repository from the
                    // factory is not used to save this object.
                    if (repo.GetType().Name != mammal.ModelType + "Repository")
                    {
                        string message = nameof(MammalRepository) + "::" + nameof(SaveDerived) + " - " + "Failed: " + "The factory returned a " + repo.GetType().Name + " and we were expecting a " + mammal.ModelType + "Repository" + ".";
                        ZooModelsLogger.LogError(message);
                        LastError = message;
                        return false;
                    }

                    if (!repo.Save(mammal, SaveOptions))
                    {
                        string message = nameof(MammalRepository) + "::" + nameof(SaveDerived) + " - " + "Failed: " + "Couldn't save '" + mammal.Name + "' - " + repo.LastError + ".";
                        ZooModelsLogger.LogError(message);
                        LastError = message;
                        return false;
                    }

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // The stored message has no exception detail. The exception itself goes only to
                // the log.
                string message = nameof(MammalRepository) + "::" + nameof(SaveDerived) + " - " + "Failed: " + ".";
                ZooModelsLogger.LogError(message, ex);
                LastError = message;
                return false;
            }
            finally
            {
                ZooModelsLogger.LogVerbose(nameof(MammalRepository) + "::" + nameof(SaveDerived) + " - Exiting Method");
            }
        }

        /// <summary>
        /// Leaves deletion to the base class and only logs its LastError on failure.
        /// </summary>
        public override bool DeleteChildren(System.Guid ParentId)
        {
            if (!base.DeleteChildren(ParentId))
            {
                ZooModelsLogger.LogError(_ts, LastError);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes ids in order and stops at the first failure. Earlier ids stay deleted, later
        /// ones are not attempted, and an empty list returns true.
        /// </summary>
        public override bool Delete(List<System.Guid> Ids)
        {
            if (Ids.Count == 0) return true;

            foreach (var id in Ids)
            {
                if (!Delete(id))
                {
                    return false;
                }
            }

            return true;
        }

        public override List<ZooBase> ExecuteCustomStoredProcedure(string customStoredProcedureName, Dictionary<string, object> parameters)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Saves a mammal in two layers on one connection: the base repository's data through
        /// base.Save, then the mammal-specific data through MammalDA. Returns false with LastError
        /// set on any failure.
        /// </summary>
        public override bool Save(ZooBase model, SaveOptions SaveOptions = SaveOptions.Dirty)
        {
            LastError = string.Empty;
            ZooModelsLogger.LogInfo(_ts, "Enter Save");

            var mammal = model as Mammal;

            if (mammal == null)
            {
                // Names the runtime type that was passed so the caller can pick the matching
                // repository.
                LastError = "The model passed in, was a '" + model.GetType().Name + "', please call the correct Repository save method.";
                ZooModelsLogger.LogVerbose(_ts, "Mammal::Save - Error: " + LastError + ".");
                return false;
            }

            bool hasToEndConnection = StartConnection(Connection);

            // No-op unless StartConnection leaves Connection null.
            if (Connection == null)
            {
                return false;
            }


            try
            {
                // With the default SaveOptions.Dirty, a clean mammal writes nothing but still
                // reaches the success path below. Any other option forces the write.
                if (mammal.IsDirty || SaveOptions != global::Zoo.Models.SaveOptions.Dirty)
                {
                    // The base layer is written first, and if it fails the mammal-specific save is
                    // skipped.
                    if (!base.Save(mammal, SaveOptions))
                    {
                        // There is no finally block in this method, so every exit calls
                        // FinishConnection itself.
                        FinishConnection(hasToEndConnection);
                        return false;
                    }

                    var mammalDataAccess = new MammalDA(ConnectionString)
                    {
                        Connection = Connection,
                    };

                    if (!mammalDataAccess.Save(mammal))
                    {
                        LastError = mammalDataAccess.LastError;
                        FinishConnection(hasToEndConnection);
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                ZooModelsLogger.LogError(_ts, string.Format("Error saving Mammal {0}", mammal.Name), ex);
                LastError = ex.ToString();
                FinishConnection(hasToEndConnection);
                return false;
            }

            // A mammal whose Id is still empty returns success without clearing Changes.
            if (mammal.Id == System.Guid.Empty)
            {
                ZooModelsLogger.LogInfo(_ts, "Exit Save");
                FinishConnection(hasToEndConnection);
                return true;
            }

            ZooModelsLogger.LogInfo(_ts, "Exit Save");
            // After a save, or a skipped save of a clean object, Changes is cleared so the object
            // reads as unmodified.
            mammal.Changes.Clear();
            FinishConnection(hasToEndConnection);
            return true;

        }

        #endregion

    }
}
