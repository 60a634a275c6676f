/*
 * Integration tests for the SQL Server repositories, each run on a database of its own made by
 * CreateNewDatabase. Save writes new ids and versions back into the models, and resetting an Id
 * saves a new version of the same record. GetAll light-loads the latest versions, and GetChildren
 * fills them in. Other tests cover field lookups, deletes with their links, and child and
 * derived-type methods. Repositories must close any connection they opened themselves. Failures
 * mostly come back as false with LastError, though a few tests expect an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using Zoo.Models.DataAccess;
using Zoo.Models.Repositories;

namespace Zoo.Models.Tests
{
    public class RepositoryTests
    {
        /// <summary>
        /// A new database of its own, so tests never share one through DefaultConnectionString.
        /// </summary>
        internal static string NewDatabase()
        {
            // The "N" format gives 32 hex digits with no dashes, so the name contains only letters
            // and digits.
            string name = "ZooTest" + Guid.NewGuid().ToString("N");
            string connectionString = $"Server=localhost;Database={name};Integrated Security=true;";
            Assert.True(ZooModelsSQLServerFactory.CreateNewDatabase(name, connectionString, true));
            return connectionString;
        }

        internal static Zoo NewZoo(string name, string state = "NY")
        {
            var aquarium = new Aquarium { Name = "Aquarium of " + name };
            aquarium.Fish.Add(new Fish { Name = "Fish of " + name, Fins = 5 });
            var zoo = new Zoo { Name = name, City = "New York", State = state, OnSiteAquarium = aquarium };
            zoo.Animals.Add(new Mammal { Name = "Gorilla of " + name, Arms = 2, Legs = 2 });
            return zoo;
        }

        [Fact]
        public void SaveWritesIdsBackAndGetLoadsTheWholeZoo()
        {
            string db = NewDatabase();
            var zoo = NewZoo("Zoo1");
            var repository = new ZooRepository(db);
            // Passing LastError as the message shows the repository's error when a save fails.
            Assert.True(repository.Save(zoo), repository.LastError);

            // Save writes Id, Version 1 and VersionId into the objects it saved, nested ones
            // included, and clears IsDirty.
            Assert.NotEqual(Guid.Empty, zoo.Id);
            Assert.Equal(1, zoo.Version);
            Assert.NotEqual(Guid.Empty, zoo.VersionId);
            Assert.NotEqual(Guid.Empty, zoo.OnSiteAquarium.Id);
            Assert.NotEqual(Guid.Empty, zoo.OnSiteAquarium.Fish[0].Id);
            Assert.Equal(1, ((Mammal)zoo.Animals[0]).Version);
            Assert.False(zoo.IsDirty);

            // A fresh repository loads the zoo, so the result has to come from the database.
            var loaded = (Zoo)new ZooRepository(db).Get(zoo.Id);
            Assert.True(loaded.IsFullyLoaded);
            Assert.False(loaded.IsDirty);
            Assert.Equal(("Zoo1", "New York", zoo.VersionId), (loaded.Name, loaded.City, loaded.VersionId));
            Assert.Equal(zoo.OnSiteAquarium.Id, loaded.OnSiteAquarium.Id);
            Assert.Equal(5, loaded.OnSiteAquarium.Fish.Single().Fins);
            var mammal = Assert.IsType<Mammal>(loaded.Animals.Single());
            Assert.Equal((zoo.Animals[0].Id, 2, "Mammal"), (mammal.Id, mammal.Arms, mammal.ModelType));
            // Dates are compared as text to the millisecond, so ticks finer than that need not
            // survive the database.
            Assert.Equal(zoo.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff"), loaded.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
        }

        [Fact]
        public void ResettingTheIdSavesANewVersion()
        {
            string db = NewDatabase();
            var zoo = NewZoo("Zoo1");
            var zoos = new ZooRepository(db);
            Assert.True(zoos.Save(zoo), zoos.LastError);
            var mammal = (Mammal)zoo.Animals[0];
            Guid firstId = mammal.Id;

            // Clearing the Id marks the mammal dirty, so Save inserts a new row with a new Id and
            // Version 2 under the same VersionId.
            mammal.Id = Guid.Empty;
            Assert.True(mammal.IsDirty);
            var mammals = new MammalRepository(db);
            Assert.True(mammals.Save(mammal), mammals.LastError);

            Assert.NotEqual(firstId, mammal.Id);
            Assert.Equal(2, mammal.Version);
            var versions = mammals.GetAllVersions(mammal.Id).Cast<Mammal>().ToList();
            Assert.Equal(new[] { 1, 2 }, versions.Select(v => v.Version));
            Assert.All(versions, v => Assert.Equal(mammal.VersionId, v.VersionId));
            // The old row stays as it was, and the zoo still links to the first Id.
            Assert.Equal(firstId, ((Zoo)zoos.Get(zoo.Id)).Animals[0].Id);
            Assert.Equal(firstId, new MammalRepository(db).Get(firstId).Id);
        }

        [Fact]
        public void GetAllGivesLatestVersionsLightLoadedAndGetChildrenLoadsThem()
        {
            string db = NewDatabase();
            var repository = new ZooRepository(db);
            var zoo = NewZoo("Zoo1");
            Assert.True(repository.Save(zoo), repository.LastError);
            Assert.True(repository.Save(NewZoo("Zoo2")), repository.LastError);
            zoo.Id = Guid.Empty;
            zoo.Name = "Zoo1 again";
            // The re-saved zoo becomes version 2 of Zoo1, so GetAll should give two latest rows,
            // not three.
            Assert.True(repository.Save(zoo), repository.LastError);

            var all = repository.GetAll().Cast<Zoo>().OrderBy(z => z.Name).ToList();
            Assert.Equal(new[] { "Zoo1 again", "Zoo2" }, all.Select(z => z.Name));
            Assert.Equal(2, all[0].Version);
            Assert.All(all, z => Assert.False(z.IsFullyLoaded));
            Assert.All(all, z => Assert.Empty(z.Animals));
            // The base data-access class is given its own open connection to call the ZooGetAll
            // procedure directly and compare it with GetAll; the connection is closed in finally.
            var da = new DataAccessBase(db) { Connection = DataAccessBase.OpenConnection(db) };
            try { Assert.Equal(all.Select(z => (z.Id, z.Name)), da.GetAll("ZooGetAll").Select(z => (z.Id, z.Name)).OrderBy(z => z.Name)); }
            finally { DataAccessBase.CloseConnection(da.Connection); }

            // GetChildren fills a light-loaded zoo in place, after which it counts as fully
            // loaded.
            foreach (var item in all)
                Assert.True(repository.GetChildren(item), repository.LastError);
            Assert.All(all, z => Assert.True(z.IsFullyLoaded));
            Assert.All(all, z => Assert.IsType<Mammal>(z.Animals.Single()));
            Assert.All(all, z => Assert.Single(z.OnSiteAquarium.Fish));
        }

        [Fact]
        public void GetByFieldAndExistsMatchTheLatestRows()
        {
            string db = NewDatabase();
            var repository = new ZooRepository(db);
            var zoo = NewZoo("Zoo1");
            Assert.True(repository.Save(zoo), repository.LastError);
            Assert.True(repository.Save(NewZoo("Zoo2", "NJ")), repository.LastError);

            Assert.Equal("Zoo1", ((Zoo)repository.Get("State", "NY").Single()).Name);
            // "new york" matches both zoos' "New York", so the field match ignores case.
            Assert.Equal(2, repository.Get("City", "new york").Count);
            Assert.True(repository.Exists("Name", "Zoo2"));
            Assert.True(repository.Exists("Id", zoo.Id.ToString()));
            Assert.False(repository.Exists("Name", "Zoo3"));
            // A lookup that finds nothing is not an error, but an empty value is refused and sets
            // LastError.
            Assert.Empty(repository.LastError);
            Assert.False(repository.Exists("Name", ""));
            Assert.NotEmpty(repository.LastError);
        }

        [Fact]
        public void DeleteOfAFishTakesItsAnimalRowAndDeleteOfAZooItsLinks()
        {
            string db = NewDatabase();
            var zoo = NewZoo("Zoo1");
            var zoos = new ZooRepository(db);
            Assert.True(zoos.Save(zoo), zoos.LastError);
            var fish = zoo.OnSiteAquarium.Fish[0];

            var fishes = new FishRepository(db);
            // Deleting a fish also removes its Animal row, and the aquarium then lists no fish.
            Assert.True(fishes.Delete(fish.Id), fishes.LastError);
            Assert.False(new AnimalRepository(db).Exists("Id", fish.Id.ToString()));
            Assert.Empty(new AquariumRepository(db).GetChildren(zoo.OnSiteAquarium.Id, "Fish"));

            // Deleting the zoo removes the zoo and its Animals links but leaves the gorilla's
            // Animal row.
            Assert.True(zoos.Delete(zoo.Id), zoos.LastError);
            Assert.False(zoos.Exists("Id", zoo.Id.ToString()));
            Assert.Empty(zoos.GetChildren(zoo.Id, "Animals"));
            Assert.True(new AnimalRepository(db).Exists("Id", zoo.Animals[0].Id.ToString()));
        }

        [Fact]
        public void SaveChildAppendsAndDeleteChildRemovesOneLink()
        {
            string db = NewDatabase();
            var zoo = NewZoo("Zoo1");
            var repository = new ZooRepository(db);
            Assert.True(repository.Save(zoo), repository.LastError);
            var bear = new Animal { Name = "Bear", Legs = 4 };
            var shark = new Fish { Name = "Shark", Fins = 7 };

            // The per-property Save_Animals and the generic SaveChild both append, and GetChildren
            // returns the links in the order they were saved, each as its derived type.
            Assert.True(repository.Save_Animals(zoo.Id, bear), repository.LastError);
            Assert.True(repository.SaveChild(zoo.Id, shark, "Animals"), repository.LastError);
            var animals = repository.GetChildren(zoo.Id, "Animals");
            Assert.Equal(new[] { zoo.Animals[0].Id, bear.Id, shark.Id }, animals.Select(a => a.Id));
            Assert.Equal(7, Assert.IsType<Fish>(animals[2]).Fins);

            // DeleteChild removes only the bear's link, and an unknown property name fails with
            // LastError naming it.
            Assert.True(repository.DeleteChild(zoo.Id, bear.Id, "Animals"), repository.LastError);
            Assert.Equal(new[] { zoo.Animals[0].Id, shark.Id }, repository.GetChildren(zoo.Id, "Animals").Select(a => a.Id));
            Assert.False(repository.SaveChild(zoo.Id, bear, "Keepers"));
            Assert.Contains("Keepers", repository.LastError);
        }

        [Fact]
        public void GetChildrenByPropertyOnAFreshRepository()
        {
            string db = NewDatabase();
            var zoo = NewZoo("Zoo1");
            var repository = new ZooRepository(db);
            Assert.True(repository.Save(zoo), repository.LastError);

            // Each call uses a fresh repository, so loading children by parent Id and property
            // name needs no earlier Get.
            var fish = new AquariumRepository(db).GetChildren(zoo.OnSiteAquarium.Id, "Fish");
            Assert.Equal(5, Assert.IsType<Fish>(fish.Single()).Fins);
            var animals = new ZooRepository(db).GetChildren(zoo.Id, "Animals");
            Assert.Equal(2, Assert.IsType<Mammal>(animals.Single()).Arms);
            // The single aquarium comes back as a one-element list, already holding its fish.
            var aquarium = Assert.IsType<Aquarium>(new ZooRepository(db).GetChildren(zoo.Id, "OnSiteAquarium").Single());
            Assert.Equal((zoo.OnSiteAquarium.Id, 1), (aquarium.Id, aquarium.Fish.Count));
        }

        [Fact]
        public void GetChildrenOfAModelClosesTheConnectionItOpened()
        {
            string db = NewDatabase();
            var zoo = NewZoo("Zoo1");
            Assert.True(new ZooRepository(db).Save(zoo));

            var zoos = new ZooRepository(db);
            Assert.True(zoos.GetChildren(zoo), zoos.LastError);
            // GetChildren opened its own connection, and it must set Connection back to null once
            // done.
            Assert.Null(zoos.Connection);
            var aquariums = new AquariumRepository(db);
            Assert.True(aquariums.GetChildren(zoo.OnSiteAquarium), aquariums.LastError);
            Assert.Null(aquariums.Connection);
        }

        [Fact]
        public void SavesThatStopEarlyCloseTheConnectionTheyOpened()
        {
            string db = NewDatabase();
            var zoo = NewZoo("Zoo1");
            var zoos = new ZooRepository(db);
            Assert.True(zoos.Save(zoo), zoos.LastError);
            var aquariums = new AquariumRepository(db);

            // Each call below either saves, returns false early or throws, and in every case the
            // connection it opened must be closed.
            Assert.True(aquariums.Save(new Aquarium()));
            Assert.Null(aquariums.Connection);
            Assert.False(aquariums.SaveChild(Guid.Empty, new Fish(), "Fish"));
            Assert.Null(aquariums.Connection);
            Assert.False(aquariums.SaveChildren(zoo.OnSiteAquarium.Id, new[] { new Fish() }, "Fish"));
            Assert.Null(aquariums.Connection);
            Assert.False(zoos.SaveChild(Guid.Empty, new Animal(), "Animals"));
            Assert.Null(zoos.Connection);
            Assert.False(zoos.SaveChildren(zoo.Id, new[] { new Animal() }, "Animals"));
            Assert.Null(zoos.Connection);
            // Saving an existing fish or animal under a random parent Id throws rather than
            // returning false.
            Assert.ThrowsAny<Exception>(() => aquariums.SaveChild(Guid.NewGuid(), zoo.OnSiteAquarium.Fish[0], "Fish"));
            Assert.Null(aquariums.Connection);
            Assert.ThrowsAny<Exception>(() => zoos.SaveChild(Guid.NewGuid(), zoo.Animals[0], "Animals"));
            Assert.Null(zoos.Connection);

            // A blank fish added to the aquarium makes both the aquarium's and the zoo's save
            // fail.
            zoo.OnSiteAquarium.Fish.Add(new Fish());
            Assert.False(aquariums.Save(zoo.OnSiteAquarium));
            Assert.Null(aquariums.Connection);
            Assert.False(zoos.Save(zoo));
            Assert.Null(zoos.Connection);
        }

        [Fact]
        public void DerivedMethodsFollowTheModelType()
        {
            string db = NewDatabase();
            var repository = new AnimalRepository(db);
            var fish = new Fish { Name = "Nemo", Fins = 3 };
            var mammal = new Mammal { Name = "Bat", Arms = 2 };

            // SaveDerived follows the runtime type, Fish or Mammal, and GetDerived and
            // DeleteDerived take the type name.
            Assert.True(repository.SaveDerived(fish), repository.LastError);
            Assert.True(repository.SaveDerived(mammal), repository.LastError);
            Assert.Equal(3, Assert.IsType<Fish>(repository.GetDerived(fish.Id, "Fish")).Fins);
            Assert.Equal(2, Assert.IsType<Mammal>(repository.GetDerived(mammal.Id, "Mammal")).Arms);

            Assert.True(repository.DeleteDerived(fish.Id, "Fish"), repository.LastError);
            Assert.True(repository.DeleteDerived(mammal.Id, "Mammal"), repository.LastError);
            Assert.False(repository.Exists("Id", fish.Id.ToString()));
            Assert.False(new MammalRepository(db).Exists("Id", mammal.Id.ToString()));
            // A plain ZooBase has no derived type to save, so it is refused.
            Assert.False(repository.SaveDerived(new ZooBase()));
        }

        [Fact]
        public void ExecuteCustomStoredProcedureRunsAProcedureTheCallerCreated()
        {
            string db = NewDatabase();
            var repository = new ZooRepository(db);
            Assert.True(repository.Save(NewZoo("Zoo1", "NJ")), repository.LastError);
            Assert.True(repository.Save(NewZoo("Zoo2")), repository.LastError);

            // ZooDA gets an open connection, which also runs the CREATE PROCEDURE; the connection
            // is closed in finally.
            var da = new ZooDA(db) { Connection = DataAccessBase.OpenConnection(db) };
            try
            {
                using (var create = new SqlCommand("CREATE PROCEDURE ZooByState @State NVARCHAR(50) = NULL AS BEGIN SELECT * FROM Zoo WHERE State = @State; END", da.Connection))
                    create.ExecuteNonQuery();
                // Parameters go by name in a dictionary, and only Zoo1 was saved in NJ.
                var found = da.ExecuteCustomStoredProcedure("ZooByState", new Dictionary<string, object> { { "@State", "NJ" } });
                Assert.Equal("Zoo1", found.Single().Name);
            }
            finally { DataAccessBase.CloseConnection(da.Connection); }
        }

        [Fact]
        public void AMissingDatabaseFailsWithLastError()
        {
            // The database was never created, so GetAll returns an empty list and LastError
            // reports the failed open.
            var repository = new ZooRepository("Server=localhost;Database=NoSuchZooDatabase;Integrated Security=true;");
            Assert.Empty(repository.GetAll());
            Assert.Contains("Failed to open the connection", repository.LastError);
        }
    }
}
