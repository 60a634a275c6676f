/*
 * Unit tests for the model classes and the factories. Setters record Changes and set IsDirty
 * unless the static Change.TrackingOff switch is on. Clone, Copy, Compare and CopyToInstance are
 * checked through every level of a zoo. The factories map model names to exporter, importer and
 * repository classes and report unknown names through LastError. The tests also cover database
 * creation and the logger's exception text.
 */
using System;
using System.Linq;
using Xunit;
using Zoo.Models.Exports;
using Zoo.Models.Imports;
using Zoo.Models.Logging;
using Zoo.Models.Repositories;

namespace Zoo.Models.Tests
{
    /// <summary>
    /// Change.TrackingOff is a static flag, so the tests that switch it run in a collection that
    /// does not run in parallel with any other; otherwise a setter in another test could go
    /// unrecorded.
    /// </summary>
    [CollectionDefinition("TrackingOff", DisableParallelization = true)]
    public class TrackingOffCollection { }

    [Collection("TrackingOff")]
    public class ModelTests
    {
        internal static Zoo NewZoo()
        {
            var zoo = new Zoo { Id = Guid.NewGuid(), Name = "Zoo", City = "New York", Version = 2 };
            zoo.OnSiteAquarium = new Aquarium { Id = Guid.NewGuid(), Name = "Aquarium" };
            zoo.OnSiteAquarium.Fish.Add(new Fish { Id = Guid.NewGuid(), Name = "Fish", Fins = 5 });
            zoo.Animals.Add(new Mammal { Id = Guid.NewGuid(), Name = "Gorilla", Arms = 2, Legs = 2 });
            zoo.Animals.Add(new Fish { Id = Guid.NewGuid(), Name = "Shark", Fins = 7 });
            return zoo;
        }

        [Fact]
        public void SettersLogChangesUnlessTrackingIsOff()
        {
            var fish = new Fish();
            Assert.False(fish.IsDirty);
            fish.Name = "Nemo";
            fish.Fins = 3;
            // Setting Fins to the same value again adds no second entry, so only Name and Fins are
            // listed. Values are stored as text, with the int default 0 as the original value.
            fish.Fins = 3;
            Assert.True(fish.IsDirty);
            Assert.Equal(new[] { "Name", "Fins" }, fish.Changes.Select(c => c.Key));
            Assert.Equal("3", fish.Changes[1].CurrentValue);
            Assert.Equal("0", fish.Changes[1].OriginalValue);

            var aquarium = new Aquarium();
            Change.TrackingOff = true;
            try
            {
                aquarium.Name = "Quiet";
                // With tracking off, neither a setter nor adding to the Fish list marks the
                // aquarium dirty. Finally turns tracking back on even if a line throws.
                aquarium.Fish.Add(fish);
            }
            finally { Change.TrackingOff = false; }
            Assert.False(aquarium.IsDirty);
            Assert.Equal("Quiet", aquarium.Name);
        }

        [Fact]
        public void CopyCloneAndCompareCarryEveryLevel()
        {
            var zoo = NewZoo();

            var clone = (Zoo)zoo.Clone();
            Assert.True(clone.IsEqual(zoo));
            // A clone carries the Changes list as well as the values, including derived fields
            // such as Fins on the Fish in Animals.
            Assert.Equal(zoo.Changes.Count, clone.Changes.Count);
            Assert.Equal(7, Assert.IsType<Fish>(clone.Animals[1]).Fins);
            Assert.Equal(5, clone.OnSiteAquarium.Fish[0].Fins);

            var copy = new Zoo();
            copy.Copy(zoo);
            Assert.True(copy.IsEqual(zoo));
            // Copy replays the values through the setters, so the copy records a Name change.
            Assert.Contains(copy.Changes, c => c.Key == "Name" && c.CurrentValue == "Zoo");

            var compared = new Zoo();
            compared.Compare(zoo);
            Assert.True(compared.IsEqual(zoo));
            Assert.Equal(2, Assert.IsType<Mammal>(compared.Animals[0]).Arms);

            // Changing the clone's fish makes the clone unequal while the original is untouched.
            // This shows that IsEqual reaches the aquarium's fish and that the clone does not
            // share them.
            clone.OnSiteAquarium.Fish[0].Fins = 6;
            Assert.False(clone.IsEqual(zoo));
            var fish = (Fish)zoo.Animals[1];
            Assert.False(new Fish(fish) { Fins = 1 }.IsEqual(fish));

            var aquarium = (Aquarium)zoo.OnSiteAquarium.Clone();
            aquarium.City = "Boston";
            Assert.False(aquarium.IsEqual(zoo.OnSiteAquarium));
            // CopyToInstance after a City change must leave one fish, not add the source's fish to
            // the existing ones; the zoo check below does the same for its two animals.
            aquarium.CopyToInstance(zoo.OnSiteAquarium);
            Assert.Single(aquarium.Fish);
            compared.City = "Boston";
            Assert.False(compared.IsEqual(zoo));
            compared.CopyToInstance(zoo);
            Assert.Equal(2, compared.Animals.Count);

            clone.OnSiteAquarium = null;
            // Assigning an existing aquarium keeps that very instance, and a zoo with no aquarium
            // still clones.
            clone.OnSiteAquarium = zoo.OnSiteAquarium;
            Assert.Same(zoo.OnSiteAquarium, clone.OnSiteAquarium);
            clone.OnSiteAquarium = null;
            Assert.Equal("Zoo", clone.Clone().Name);
        }

        /// <summary>
        /// Names are matched without regard to case, as "aquarium" and "FISH" show.
        /// </summary>
        [Theory]
        [InlineData("Zoo", typeof(ZooExporter), typeof(ZooImporter), typeof(ZooRepository))]
        [InlineData("aquarium", typeof(AquariumExporter), typeof(AquariumImporter), typeof(AquariumRepository))]
        [InlineData("Animal", typeof(AnimalExporter), typeof(AnimalImporter), typeof(AnimalRepository))]
        [InlineData("FISH", typeof(FishExporter), typeof(FishImporter), typeof(FishRepository))]
        [InlineData("Mammal", typeof(MammalExporter), typeof(MammalImporter), typeof(MammalRepository))]
        public void FactoriesHandOutEachModelsClasses(string name, Type exporter, Type importer, Type repository)
        {
            Assert.IsType(exporter, ZooModelsFactory.GetExporter(name));
            Assert.IsType(importer, ZooModelsFactory.GetImporter(name));
            // Creating a repository with a connection string does not have to open a connection.
            Assert.IsType(repository, ZooModelsSQLServerFactory.GetRepository(name, "Database=x"));
        }

        [Fact]
        public void CreateNewDatabaseWithoutDropMakesTheDatabase()
        {
            string name = "ZooTest" + Guid.NewGuid().ToString("N");
            string db = $"Server=localhost;Database={name};Integrated Security=true;";
            // The call passes no drop argument, and the new database must then accept a save.
            Assert.True(ZooModelsSQLServerFactory.CreateNewDatabase(name, db));
            var repository = new ZooRepository(db);
            Assert.True(repository.Save(new Zoo { Name = "Zoo1" }), repository.LastError);
        }

        [Fact]
        public void ExceptionToStringWritesEachWrappedException()
        {
            string text = ZooModelsLogger.ExceptionToString(new AggregateException(new InvalidOperationException("Tank is empty")));
            // Each wrapped exception is written on an InnerException line with its type and
            // message.
            Assert.Contains("InnerException: ExceptionType: System.InvalidOperationException ExceptionMessage: Tank is empty", text);
        }

        [Fact]
        public void FactoriesSetLastErrorForAnUnknownModel()
        {
            // An unknown name gives an object whose LastError names the missing class.
            Assert.Contains("GiraffeExporter", ZooModelsFactory.GetExporter("Giraffe").LastError);
            Assert.Contains("GiraffeImporter", ZooModelsFactory.GetImporter("Giraffe").LastError);
            Assert.Contains("GiraffeRepository", ZooModelsSQLServerFactory.GetRepository("Giraffe").LastError);
        }
    }
}
