/*
 * Runs a console walk-through of the Zoo.Models data layer. It reads a connection string from
 * appsettings.json, stores it in the static ZooBaseRepository.DefaultConnectionString and creates
 * a ZooModelsSample database. It then builds a Zoo object graph, saves it and exercises the rest
 * of the layer: new versions made by clearing Ids, child-only saves, bulk inserts through
 * CreateNewZoo, light and full loads, property lookups, version listing, deletion and object
 * comparison. Commentary and results are printed at each step. Repositories are created only after
 * the connection string is set. A missing setting, a failed database creation, a failed bulk save
 * or a failed child load ends Main early.
 */
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Collections.Generic;
using Zoo.Models;
using Zoo.Models.Repositories;
using Zoo.Models.Imports;
using Zoo.Models.Exports;

using MM = Zoo.Models;

namespace ZenmeRel
{
    /// <summary>
    /// Holds the entry point and one helper that builds sample data; the class keeps no state of
    /// its own.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Runs every step in order and reuses the saved zoo and mammal instances across steps, so
        /// moving or removing an earlier step changes what the later output shows.
        /// </summary>
        static void Main(string[] args)
        {
            // The two true arguments make the file optional, so a missing file does not throw
            // here, and ask for a reload when the file changes.
            IConfigurationBuilder builder = new ConfigurationBuilder().AddJsonFile("appsettings.json", true, true);
            IConfigurationRoot Configuration = builder.Build();

            if (Configuration.Providers.Count() == 0)
            {
                Console.WriteLine("Could not find appsettings.json");
                return;
            }
          
            // GetConnectionString reads the Database entry under the ConnectionStrings section and
            // returns null when that entry is absent.
            var connectionString = Configuration.GetConnectionString("Database");
            // Null and empty are treated alike: both stop the run before any database work starts.
            if (string.IsNullOrEmpty(connectionString))
            {
                Console.WriteLine("Could not find ConnectionString Database in appsettings.json");
                Console.WriteLine("Make sure the file property build action for appsettings.json is set to CopyAlways.");
                return;
            }

            Console.WriteLine("Acquired connection string from appsettings.json\n");
            Console.WriteLine("Attaching your connection to the Base repository");
            // Each repository created below (ZooRepository, MammalRepository, AnimalRepository) is
            // constructed after this assignment. This static value must therefore be set first.
            ZooBaseRepository.DefaultConnectionString = connectionString;
            Console.WriteLine("DefaultConnectionString has been set");
            Console.WriteLine("\r\nThis property is static and used for all repository instances that will be created\r\nSo you only need to set this up once at startup");
            Console.WriteLine("\nIf you don't already have a database you can automatically create one using the factory");
            Console.WriteLine("Running CreateNewDatabase factory function");

            // The call returns a bool rather than throwing, and false ends Main. The meaning of
            // the trailing true argument is not shown here.
            if (!ZooModelsSQLServerFactory.CreateNewDatabase("ZooModelsSample", connectionString, true))
            {
                Console.WriteLine("CreateNewDatabase failed. You may need to create an empty database first called ZooModelsSample");
                return;
            }

            Console.WriteLine("Database ZooModelsSample was created successfully");
            Console.WriteLine("You now have a fully functional database and can save objects\n");

            // The mammal is kept in a variable because it is saved again later on its own, after
            // its Id is cleared.
            Mammal mammal = new Mammal();
            mammal.Name = "Gorilla";
            mammal.Arms = 2;
            mammal.Legs = 2;
            mammal.CreatedDate = DateTime.Now;
            Console.WriteLine("Mammal object created");

            Fish fish = new Fish();
            fish.Name = "Fish";
            fish.Legs = 0;
            fish.Fins = 5;
            fish.CreatedDate = DateTime.Now;
            Console.WriteLine("Fish object created");

            Aquarium aquarium = new Aquarium();
            aquarium.Name = "Some Aquarium";
            aquarium.CreatedDate = DateTime.Now;
            Console.WriteLine("Aquarium object created");

            // The fish goes into the aquarium's collection before the aquarium is attached to the
            // zoo, so the whole graph exists in memory before the single save.
            aquarium.Fish.Add(fish);
            Console.WriteLine("Fish object added to aquarium Fish collection");

            // Inside this namespace a bare Zoo resolves to the Zoo namespace rather than the
            // class, so the model is reached through the MM alias.
            MM.Zoo zoo = new MM.Zoo();
            zoo.Name = "Its a Zoo";
            zoo.AddressLine1 = "555 Main st.";
            zoo.City = "New York";
            zoo.State = "NY";
            zoo.Zip = "55555";
            Console.WriteLine("Zoo object created");

            zoo.Animals.Add(mammal);
            zoo.OnSiteAquarium = aquarium;
            Console.WriteLine("Aquarium and Animal added to the zoo\n");
            Console.WriteLine("The way that this model is set up Zoo contains two collections of objects\r\nThe objects that live within those collections are considered children of the Zoo\r\nSo you can just save the Zoo and all those objects will save too");

            ZooRepository ZRepository = new ZooRepository();
            Console.WriteLine("Running Zoo Save");
            // Save reports failure through its bool result, with the message in the repository's
            // LastError. On false the message is printed and execution moves to the next step.
            if (!ZRepository.Save(zoo))
                Console.WriteLine(ZRepository.LastError);
            Console.WriteLine("Zoo Saved successfully\n");

            Console.WriteLine("After saving an object the instance will be auto updated with the Id it was given on save");
            // The Ids printed here are whatever the Save call above left on the in-memory
            // instances.
            Console.WriteLine(string.Format("Saved objects now have an Id Zoo: {0}", zoo.Id));
            Console.WriteLine(string.Format("Child objects also have Ids now as well. Aquarium: {0}\n", zoo.OnSiteAquarium.Id));

            Console.WriteLine("When saving data there is also an enum called SaveOptions that can be sent in.\r\nSaveOpions : Dirty (Default), NoChildren, Managed, All\r\nDirty will only save objects that have changes. This is the default option\r\nNoChildren will ignore saving child objects.\r\nManaged will force the save of child objects, whose existence is dependent on the parent object.\r\nAll will force save the entire object and its children\r\n");
            Console.WriteLine("To create a new version of an object, simply reset the Id field.\r\nAll Versions of an object will be linked together using the VersionId that gets generated for you\r\nYou should not clear that field\r\n");
            Console.WriteLine(string.Format("Current Mammal object \r\nId : {0} \r\nVersion : {1} \r\nVersionId : {2}", mammal.Id, mammal.Version, mammal.VersionId));
            Console.WriteLine("Clearing Mammal object Id to create a new version");

            // Clearing Id while leaving VersionId unchanged is the step the printed text relies on
            // to turn the next save into a new version.
            mammal.Id = Guid.Empty;
            Console.WriteLine(string.Format("\r\nMammal object \r\nId : {0} \r\nVersion : {1} \r\nVersionId : {2}", mammal.Id, mammal.Version, mammal.VersionId));

            MammalRepository MRepository = new MammalRepository();

            Console.WriteLine("Running Mammal Save");
            // A separate MammalRepository saves just the mammal, without going through the zoo.
            if (!MRepository.Save(mammal))
                Console.WriteLine(MRepository.LastError);
            Console.WriteLine("Mammal Saved successfully");
            Console.WriteLine(string.Format("New Mammal Version \r\nId : {0} \r\nVersion : {1} \r\nVersionId : {2}\r\n", mammal.Id, mammal.Version, mammal.VersionId));
            Console.WriteLine("The version that was used for the collection in the Zoo is still retained and still exists.");

            Console.WriteLine("Getting Zoo from DB\n");
            // Get returns a base type, so the result is cast to MM.Zoo. Indexing Animals[0]
            // assumes the loaded zoo has at least one animal and throws otherwise.
            MM.Zoo tZoo = (MM.Zoo)ZRepository.Get(zoo.Id);
            Console.WriteLine(string.Format("Zoo from DB child Mammal object \r\nId : {0} \r\nVersion : {1}\r\n", tZoo.Animals[0].Id, tZoo.Animals[0].Version));

            Console.WriteLine("In order to update that collections object you can just save the Zoo again.\n");
            // The zoo is saved again so its stored Animals entry can be compared with the mammal's
            // new version. tZoo is then reloaded to show the result.
            if (!ZRepository.Save(zoo))
                Console.WriteLine(ZRepository.LastError);
            Console.WriteLine("Zoo saved successfully");

            tZoo = (MM.Zoo)ZRepository.Get(zoo.Id);
            Console.WriteLine(string.Format("Mammal object \r\nId : {0} \r\nVersion : {1}\r\n", mammal.Id, mammal.Version));
            Console.WriteLine(string.Format("Zoo from DB child Mammal object \r\nId : {0} \r\nVersion : {1}\r\n", tZoo.Animals[0].Id, tZoo.Animals[0].Version));

            Console.WriteLine("\r\nIf you dont want to save the entire object, just the children you can call the SaveChild or SaveChildren switch methods. \r\nThese methods are useful coming in from a WebApi when you have a large model and only need to update the children\r\nOtherwise you can just call the specific SaveChild methods\r\n");
            Console.WriteLine("Creating a new Animal object for the Zoo");
            
            Animal bear = new Animal();
            bear.Name = "Bear";
            bear.Legs = 2;
            bear.CreatedDate = DateTime.Now;

            Console.WriteLine("Calling Save_Animals on ZooRepisotry");
            // Save_Animals takes the parent Id and a single child, so the zoo itself is not passed
            // or saved.
            if (!ZRepository.Save_Animals(zoo.Id, bear))
                Console.WriteLine("Error occurred saving child Animal\r\n" + ZRepository.LastError);
            else
            {
                // The count printed here comes from tZoo as it was loaded before the bear was
                // added. The reload on the next line gives the count to compare against.
                Console.WriteLine(string.Format("Now that the child the next time you get the Parent object from the database the new child will come back as well\r\nCurrent Zoo child Animal object count : {0}\r\nUpdate Zoo from db", tZoo.Animals.Count()));
                tZoo = (MM.Zoo)ZRepository.Get(zoo.Id);
                Console.WriteLine(string.Format("New Zoo child Animal object count : {0}", tZoo.Animals.Count()));

                Console.WriteLine("\r\nBefore moving on lets just add some extra data into the database");

                // Adds ten zoos named Zoo0 through Zoo9. A failed save ends Main at once, so a
                // later step never runs on a partial set.
                for (int i = 0; i < 10; i++)
                {
                    var cZoo = CreateNewZoo(i);
                    if (!ZRepository.Save(cZoo))
                    {
                        Console.WriteLine(string.Format("Error occurred saving new Zoo{0} ::\r\n{1}", i, ZRepository.LastError));
                        return;
                    }
                }

                Console.WriteLine("Data added successfully\r\n");
                Console.WriteLine("Getting data from the DB can be done in a few different ways.\r\nThe first way would be to run GetAll. This will return a collection of LightLoaded objects.\r\nGetAll will also only return the latest versions of objects.\r\nWe use the term LightLoaded for returning only the top level information, meaning none of the child objects will be included.\r\nIf you want to quickly know whether an object is missing child data, you can check the IsFullyLoaded property on the model");

                // GetAll also returns the base type; Cast<MM.Zoo> converts each element and would
                // throw if any element were not a Zoo.
                List<MM.Zoo> Zoos = ZRepository.GetAll().Cast<MM.Zoo>().ToList();

                // Any(IsFullyLoaded) prints true if even one zoo in the list came back with its
                // children loaded.
                Console.WriteLine(string.Format("\r\nFound {0} Zoos in the database\r\nAny Zoo IsFullyLoaded : {1}\r\n", Zoos.Count(), Zoos.Any(z => z.IsFullyLoaded)));

                Console.WriteLine("To easily FullyLoad an object from GetAll you just need to pass it into the GetChildren method\r\nRunning GetChildren on all Zoo objects\r\n");
                // GetChildren fills each zoo in place, so the same list is checked afterwards. The
                // first failure ends Main.
                foreach (var item in Zoos)
                {
                    if (!ZRepository.GetChildren(item))
                    {
                        Console.WriteLine("Error occurred Getting child objects for " + item.Name + " ::\r\n" + ZRepository.LastError);
                        return;
                    }
                }

                Console.WriteLine(string.Format("Any Zoo Not FullyLoaded : {0}", Zoos.Any(z => z.IsFullyLoaded == false)));

                Console.WriteLine(string.Format("\r\nYou can also get data using Get(Id)\r\nThis method also includes a bool called GetChildren which is defaulted to true.\r\nYou can toggle that to LightLoad the object you're trying to get\r\n\r\nRunning Zoo Get({0}, false)", zoo.Id));

                // Passing false as the second argument asks for a light load. The zoo's Id is
                // reused so the result can be compared with the in-memory zoo later.
                var lightLoadedZoo = (MM.Zoo)ZRepository.Get(zoo.Id, false);

                Console.WriteLine(string.Format("Found Zoo {0} IsFullyLoaded : {1}", lightLoadedZoo.Id, lightLoadedZoo.IsFullyLoaded));

                Console.WriteLine("Running Zoo GetChildren");
                if (!ZRepository.GetChildren(lightLoadedZoo))
                {
                    Console.WriteLine("Error occurred Getting Children :: " + ZRepository.LastError);
                }

                Console.WriteLine(string.Format("Zoo {0} IsFullyLoaded : {1}", lightLoadedZoo.Id, lightLoadedZoo.IsFullyLoaded));

                Console.WriteLine(string.Format("\r\nIf you want find all objects in a database that have a specific value in a specific field you can use Get(PropertyName, PropertyValue)\r\n\r\nRunning Zoo Get(State, NY), Should return {0}", Zoos.Count()));

                // The field is named by a string, "State", and matched against the value "NY".
                // Every zoo saved so far uses NY, so the count should match the GetAll count
                // printed above.
                var nyZoos = ZRepository.Get("State", "NY").Cast<MM.Zoo>().ToList();
                Console.WriteLine(string.Format("Found {0} Zoos\r\nIn this particular case, all the generated data that has been used so far has the same value in that field\r\n", nyZoos.Count()));
                // "Zoo1" exists because the bulk loop above called CreateNewZoo with num = 1.
                Console.WriteLine(string.Format("If you want to quickly check whether a value already exists in the database you can use Exists(PropertyName, PropertyValue\r\n\r\nRunning Zoo Exist(Name, Zoo1)\r\n\r\nExists : {0}\r\n", ZRepository.Exists("Name", "Zoo1")));

                Console.WriteLine("\r\nWhen you have an object with multiple versions you can easily get all the versions that exist by using the GetAllVersion(Id) function.\r\nThis function operates off of the Id of an object, NOT the VersionId\r\n");
                Console.WriteLine("Creating multiple new Animal versions");

                AnimalRepository ARepository = new AnimalRepository();

                // One Animal instance is reused for every save in the loop below, which keeps a
                // single VersionId across the versions.
                Animal animal = new Animal();
                animal.CreatedDate = DateTime.Now;

                // Each pass renames the animal and saves it, then clears Id for passes 0 to 8. For
                // example, after pass 0 saves Animal0 the Id is reset, and so on, until pass 9
                // saves Animal9 and keeps its Id. That leaves animal.Id holding the Id of the
                // final save for GetAllVersions and Delete below.
                for(int i = 0; i < 10; i++)
                {
                    animal.Name = string.Format("Animal{0}", i);
                    if(!ARepository.Save(animal))
                    {
                        Console.WriteLine(string.Format("Error occurred saving Animal{0} :: {1}", i, ARepository.LastError));
                        return;
                    }

                    if (i != 9)
                        animal.Id = Guid.Empty;
                }
                Console.WriteLine(string.Format("Multiple Animal object version have been created\r\nRunning GetAllVersions{0}", animal.Id));

                // Per the printed text, GetAllVersions takes an object Id, not a VersionId, so the
                // Id kept from the last loop pass is passed here.
                List<Animal> animals = ARepository.GetAllVersions(animal.Id).Cast<Animal>().ToList();
                Console.WriteLine(string.Format("Found {0} Animals", animals.Count()));

                foreach (var item in animals)
                {
                    Console.WriteLine(string.Format("Animal Id : {0}\r\nVersion : {1}\r\nVersionId : {2}\r\n", item.Id, item.Version, item.VersionId));
                }

                Console.WriteLine("Deleting data is really simple, just call the Delete passing in the Id");
                // A failed delete only prints LastError. The Exists check that follows shows
                // whether the row is still there.
                if (!ARepository.Delete(animal.Id))
                    Console.WriteLine(string.Format("Error occurred deleting Animal {0} :: {1}", animal.Id, ARepository.LastError));

                // Exists takes the value as a string, so the Guid is converted with ToString
                // before the lookup.
                Console.WriteLine(string.Format("Animal {0} Successfully deleted\r\nCalling Exist to verify\r\n\r\nExists : {1}", animal.Id, ARepository.Exists("Id", animal.Id.ToString())));
                Console.WriteLine("\r\nIf the object your are deleting has children, those objects will still exist, unless they are dependent children\r\nWhen child property is set to managed, they will automatically be deleted when the parent is deleted");
                Console.WriteLine("\r\nWhen working with Derived models, the save, get and delete process is basically identical.\r\n\r\nAt the top level of the model there is a generated property called ModelType, which correlates to the actual type of the object.\r\n\r\nThe Model Type is whats used when saving and getting to appropriately join the various tables where each layer of data is located.\r\nWhen deleting the data, using the foreign keys the data will automatically be cleaned up from all the tales.\r\n\r\nThere are a few extra methods such as SaveDerived, GetDerived, and DeleteDerived. \r\nThese methods use the ModelType to make sure you are calling the correct methods for that type.\r\nThe methods are called internally within a normal save process, so you dont explicitly need to call them yourself\r\n");

                // Compare runs before the explanatory lines print. It records differences into
                // zoo.Changes, which is counted a few lines down, comparing the full in-memory zoo
                // with the one loaded from the database.
                zoo.Compare(lightLoadedZoo);
                Console.WriteLine("To find out specific difference between two objects of the same type, run the compare method on the object");
                Console.WriteLine("Any difference will be added to the change collection of the object that ran the method\n");
                Console.WriteLine(string.Format("Differences between in memory object and saved object {0}\n", zoo.Changes.Count()));

                Console.WriteLine("\r\nThere are also Factory classes that we supply for quickly getting an instance of an Exporter, Importer, or Repository.\r\nThe way that the Repository system is setup, you can have support for both Sqlite and Sql Server within the same project at the same time.\r\n\r\nAll the methods in the Factory classes are static, so you dont need to create an instance in order to use it anywhere in the project.\r\nThe only information needed is the Name of the Model that you are trying to use.\r\n");

                // Each factory call picks its type by the model name string "Animal". The returned
                // exporter, importer and repository are not used further in Main.
                ZooBaseExporter bExporter = ZooModelsFactory.GetExporter("Animal");
                ZooBaseImporter bImporter = ZooModelsFactory.GetImporter("Animal");

                ZooBaseRepository bRepository = ZooModelsSQLServerFactory.GetRepository("Animal");
            }
        }

        /// <summary>
        /// Builds an unsaved Zoo with one Mammal and an Aquarium holding one Fish, naming each from
        /// num, for example num = 3 gives Zoo3, Gorilla3, Fish3 and Aquarium3. Address fields match
        /// the zoo built in Main, which the State lookup relies on. Saving is left to the caller.
        /// </summary>
        private static MM.Zoo CreateNewZoo(int num)
        {
            Mammal mammal = new Mammal();
            mammal.Name = string.Format("Gorilla{0}", num);
            mammal.Arms = 2;
            mammal.Legs = 2;
            mammal.CreatedDate = DateTime.Now;

            Fish fish = new Fish();
            fish.Name = string.Format("Fish{0}", num);
            fish.Legs = 0;
            fish.Fins = 5;
            fish.CreatedDate = DateTime.Now;

            Aquarium aquarium = new Aquarium();
            aquarium.Name = string.Format("Aquarium{0}", num);
            aquarium.CreatedDate = DateTime.Now;

            // As in Main, the fish is added to the aquarium before the aquarium is attached, so
            // the returned zoo carries the complete graph for one save.
            aquarium.Fish.Add(fish);

            MM.Zoo zoo = new MM.Zoo();
            zoo.Name = string.Format("Zoo{0}", num);
            zoo.AddressLine1 = "555 Main st.";
            zoo.City = "New York";
            zoo.State = "NY";
            zoo.Zip = "55555";

            zoo.Animals.Add(mammal);
            zoo.OnSiteAquarium = aquarium;
            return zoo;
        }
    }
}
