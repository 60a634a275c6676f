/*
 * Runs LINQ queries from the repositories' QueryAll() against a fresh database filled through
 * ZooRepository. Filters, ordering and the First and Single operators are evaluated by the query
 * provider over rows from RepositoryTests.NewZoo, and derived repositories return their own model
 * types. When the database itself fails, the query throws at enumeration instead of reporting
 * through LastError.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Xunit;
using Zoo.Models.Repositories;

namespace Zoo.Models.Tests
{
    /// <summary>
    /// The repositories' QueryAll() run against a database that CreateNewDatabase makes.
    /// </summary>
    public class QueryTests
    {
        private static string NewDatabaseWithZoos(params string[] names)
        {
            string db = RepositoryTests.NewDatabase();
            var repository = new ZooRepository(db);
            foreach (string name in names)
                Assert.True(repository.Save(RepositoryTests.NewZoo(name)), repository.LastError);
            return db;
        }

        [Fact]
        public void ZooQueryEnumeratesTheMatchingZoosInOrder()
        {
            string db = NewDatabaseWithZoos("Zoo1", "Zoo2", "Zoo3");
            var other = new ZooRepository(db);
            // A second repository saves Zoo4 in NJ, so the State filter has a row it must leave
            // out.
            Assert.True(other.Save(RepositoryTests.NewZoo("Zoo4", "NJ")), other.LastError);

            var zoos = new ZooRepository(db).QueryAll()
                .Where(z => z.State == "NY" && z.Name != "Zoo1")
                .OrderByDescending(z => z.Name)
                .ToList();

            Assert.Equal(new[] { "Zoo3", "Zoo2" }, zoos.Select(z => z.Name));
            // Each result also comes back with its aquarium's Id set.
            Assert.All(zoos, z => Assert.NotEqual(Guid.Empty, z.OnSiteAquarium.Id));
        }

        [Fact]
        public void DerivedQueriesReturnTheirOwnTypes()
        {
            string db = NewDatabaseWithZoos("Zoo1");
            Assert.True(new AnimalRepository(db).Save(new Animal { Name = "Bear", Legs = 4 }));

            var fish = new FishRepository(db).QueryAll().Where(p => p.ModelType == "Fish").ToList();
            Assert.Equal(5, fish.Single().Fins);
            var mammals = new MammalRepository(db).QueryAll().Where(p => p.Arms > 1).ToList();
            Assert.Equal(2, mammals.Single().Arms);
            var animals = new AnimalRepository(db).QueryAll().OrderBy(a => a.Name).ToList();
            // The aquarium's fish and the gorilla are Animal rows too, so AnimalRepository returns
            // them alongside Bear.
            Assert.Equal(new[] { "Bear", "Fish of Zoo1", "Gorilla of Zoo1" }, animals.Select(a => a.Name));
        }

        [Fact]
        public void SingleResultsAndLiteralsCompareAsValues()
        {
            // An apostrophe in a saved name checks that string literals are quoted correctly on
            // the way to the database.
            string db = NewDatabaseWithZoos("O'Brien's Zoo", "Zoo2");
            var query = new ZooRepository(db).QueryAll();
            var obrien = query.First(z => z.Name == "O'Brien's Zoo");
            Assert.Equal("O'Brien's Zoo", obrien.Name);

            Guid id = obrien.Id;
            DateTime created = obrien.CreatedDate;
            // Captured Guid and DateTime values must compare as equal to the stored ones.
            Assert.Equal(id, query.Single(z => z.Id == id && z.CreatedDate == created).Id);
            // Only Zoo2 starts with "Zoo", so Single finds exactly one row.
            Assert.Equal("Zoo2", query.Single(z => z.Name.StartsWith("Zoo")).Name);
            Assert.Null(query.FirstOrDefault(z => z.Name == "Nowhere"));
            // No zoo was created more than a day after the first, so SingleOrDefault returns null.
            Assert.Null(query.SingleOrDefault(z => z.CreatedDate > created.AddDays(1)));
        }

        [Fact]
        public void AQueryThatFailsOnTheDatabaseThrows()
        {
            string db = NewDatabaseWithZoos("Zoo1");
            using (var connection = new SqlConnection(db))
            {
                connection.Open();
                // The Zoo table is dropped through a plain SqlCommand, so the next query fails on
                // the database.
                using (var drop = new SqlCommand("DROP TABLE Zoo", connection))
                    drop.ExecuteNonQuery();
            }
            // Building the query does not run it; the failure comes when ToList or FirstOrDefault
            // executes it.
            var query = new ZooRepository(db).QueryAll();
            Assert.ThrowsAny<Exception>(() => query.ToList());
            Assert.ThrowsAny<Exception>(() => query.FirstOrDefault(z => z.Name == "Zoo1"));
        }
    }
}
