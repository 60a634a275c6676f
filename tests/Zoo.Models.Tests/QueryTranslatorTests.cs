/*
 * Checks the SQL text that the repositories' query provider writes, through
 * IQueryText.GetQueryText, without running it. Each Where call becomes one parenthesized group
 * joined by AND, OrderBy and ThenBy become ORDER BY, and captured values are written as escaped
 * literals. Fish queries join the Animal table, and each property is read from the table that
 * holds it. Operators the translator cannot write raise NotSupportedException naming the operator.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Xunit;
using Zoo.Models.QueryProviders.Query;
using Zoo.Models.Repositories;

namespace Zoo.Models.Tests
{
    /// <summary>
    /// QueryText only translates; none of these tests enumerates a query or touches a database.
    /// </summary>
    public class QueryTranslatorTests
    {
        /// <summary>
        /// The connection string is never opened, since no query here is enumerated.
        /// </summary>
        private const string ConnectionString = "Server=x;Database=y";
        /// <summary>
        /// A Fish row is joined to its Animal row on AnimalId, which selects every Animal column
        /// plus Fins.
        /// </summary>
        private const string FishFrom = "SELECT [Animal].*, [Fish].[Fins] FROM [Animal] INNER JOIN [Fish] ON [Fish].[AnimalId] = [Animal].[Id]";

        private static string Text(IQueryable query)
        {
            return ((IQueryText)query.Provider).GetQueryText(query.Expression);
        }

        [Fact]
        public void QueryTranslator_Zoo_WhereAndOrderBy()
        {
            string closed = "Closed";
            var query = (ZooModelsQuery<Zoo>)new ZooRepository(ConnectionString).QueryAll()
                .Where(z => z.Name != closed && z.City == "Oslo")
                .Where(z => z.Version >= 2 || !(z.Zip == "0150"))
                .OrderByDescending(z => z.UpdatedDate)
                .ThenBy(z => z.Name);

            // The captured variable closed is written as the literal N'Closed'. Two Where calls
            // give two groups joined by AND, !(...) gives NOT (...), and the int Version is
            // written unquoted.
            Assert.Equal("SELECT * FROM [Zoo] WHERE ([Zoo].[Name] <> N'Closed' AND [Zoo].[City] = N'Oslo')"
                + " AND ([Zoo].[Version] >= 2 OR NOT ([Zoo].[Zip] = N'0150'))"
                + " ORDER BY [Zoo].[UpdatedDate] DESC, [Zoo].[Name] ASC", query.QueryText);
        }

        [Fact]
        public void QueryTranslator_Fish_JoinsAnimalAndSingleResult()
        {
            var fish = new FishRepository(ConnectionString).QueryAll();
            var query = (ZooModelsQuery<Fish>)fish.Where(f => f.Fins > 2 && f.ModelType == "Fish");
            // Fins comes from the Fish table and ModelType from Animal, the table each column
            // lives in.
            Assert.Equal(FishFrom + " WHERE ([Fish].[Fins] > 2 AND [Animal].[ModelType] = N'Fish')", query.QueryText);

            // FirstOrDefault executes at once, so build its call and only translate it.
            Expression<Func<Fish, bool>> predicate = f => f.Legs == 0;
            Expression first = Expression.Call(typeof(Queryable), "FirstOrDefault", new[] { typeof(Fish) },
                fish.OrderBy(f => f.Name).Expression, Expression.Quote(predicate));
            // The FirstOrDefault predicate becomes the WHERE clause and the earlier OrderBy the
            // ORDER BY. The text carries no row limit; the single result is marked on the
            // translator instead, as checked below.
            Assert.Equal(FishFrom + " WHERE [Animal].[Legs] = 0 ORDER BY [Animal].[Name] ASC",
                ((IQueryText)fish.Provider).GetQueryText(first));

            // IsSingleResult is only visible on the internal translator itself.
            Type translatorType = typeof(ZooRepository).Assembly.GetType("Zoo.Models.QueryProviders.Query.QueryTranslator");
            // The true argument lets Activator use a non-public parameterless constructor.
            // Translate is invoked only for the state it leaves behind.
            object translator = Activator.CreateInstance(translatorType, true);
            translatorType.GetMethod("Translate").Invoke(translator, new object[] { first });
            Assert.True((bool)translatorType.GetProperty("IsSingleResult").GetValue(translator));
        }

        [Fact]
        public void QueryTranslator_WritesEscapedLiterals()
        {
            string name = "O'Brien";
            string none = null;
            Guid aquariumId = Guid.Parse("8F2C1A3B-4D5E-4F60-8A7B-9C0D1E2F3A4B");
            DateTime since = new DateTime(2024, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc);
            var query = (ZooModelsQuery<Zoo>)new ZooRepository(ConnectionString).QueryAll()
                .Where(z => z.CreatedBy == name && z.OnSiteAquarium.Id == aquariumId && z.CreatedDate < since)
                .Where(z => z.AddressLine2 == null && z.State != none)
                .Where(z => z.Name.StartsWith("O'B") && z.City.Contains("50%"));

            // Traced: O'Brien doubles its quote, and the aquarium's Id maps to the
            // OnSiteAquariumId column as a lower-case quoted Guid without N. The UTC date is
            // written as yyyy-MM-dd HH:mm:ss.fff with no shift. A comparison with null, either a
            // literal or a null variable, gives IS NULL or IS NOT NULL. StartsWith becomes LIKE
            // with a trailing %, and Contains escapes its own % with a backslash and an ESCAPE
            // clause.
            Assert.Equal("SELECT * FROM [Zoo]"
                + " WHERE (([Zoo].[CreatedBy] = N'O''Brien' AND [Zoo].[OnSiteAquariumId] = '8f2c1a3b-4d5e-4f60-8a7b-9c0d1e2f3a4b')"
                + " AND [Zoo].[CreatedDate] < '2024-01-02 03:04:05.678')"
                + " AND ([Zoo].[AddressLine2] IS NULL AND [Zoo].[State] IS NOT NULL)"
                + " AND ([Zoo].[Name] LIKE N'O''B%' AND [Zoo].[City] LIKE N'%50\\%%' ESCAPE '\\')", query.QueryText);
            // A DateTime constructed inside the lambda is written the same way as a captured one.
            Assert.EndsWith("WHERE [Zoo].[CreatedDate] < '2024-01-02 03:04:05.678'", Text(new ZooRepository(ConnectionString).QueryAll()
                .Where(z => z.CreatedDate < new DateTime(2024, 1, 2, 3, 4, 5, 678, DateTimeKind.Utc))));
        }

        [Fact]
        public void QueryTranslator_UnsupportedOperatorsThrow()
        {
            var zoos = new ZooRepository(ConnectionString).QueryAll();

            // Projection, grouping, paging and string methods such as ToUpper are refused, each
            // with a message naming the operator.
            Assert.Contains("Select", Assert.Throws<NotSupportedException>(() => Text(zoos.Select(z => z.Name))).Message);
            Assert.Contains("GroupBy", Assert.Throws<NotSupportedException>(() => Text(zoos.GroupBy(z => z.City))).Message);
            Assert.Contains("Skip", Assert.Throws<NotSupportedException>(() => Text(zoos.Skip(1))).Message);
            Assert.Contains("ToUpper", Assert.Throws<NotSupportedException>(() => Text(zoos.Where(z => z.Name.ToUpper() == "A"))).Message);
        }
    }
}
