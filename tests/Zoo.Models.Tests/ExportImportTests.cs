/*
 * Round-trip tests for the exporters and importers that ZooModelsFactory hands out, in XML and
 * JSON. NewZoo builds a three-level graph: a zoo, its aquarium with two fish, and animals of three
 * runtime types, all stamped with fixed audit values. Each test exports, imports the text again,
 * and checks that both objects' LastError are empty. AssertSame then compares type, IsEqual, every
 * scalar property and the Changes list, and recurses into the children in order. Refused and
 * malformed input is checked separately: it gives an empty result plus a LastError, not an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Zoo.Models.Tests
{
    public class ExportImportTests
    {
        // Whole milliseconds: the text carries no finer part of a date.
        static readonly DateTime Created = new DateTime(2024, 3, 5, 14, 7, 8, 123);

        /// <summary>
        /// Fills the identity and audit fields and returns the same object, so it can wrap an
        /// initializer inline while keeping its concrete type. UpdatedDate is 40 days and 456 ms
        /// after Created, so a lost millisecond on either date fails the comparison.
        /// </summary>
        static T Stamp<T>(T model, string name) where T : ZooBase
        {
            model.Id = Guid.NewGuid();
            model.Name = name;
            model.CreatedBy = "ann";
            model.UpdatedBy = "bob";
            model.CreatedDate = Created;
            model.UpdatedDate = Created.AddDays(40).AddMilliseconds(456);
            return model;
        }

        static Zoo NewZoo(string name)
        {
            // This aquarium and the first fish carry Version and VersionId, while Dory and the
            // other animals keep their defaults, so both set and default values make the round
            // trip.
            var aquarium = Stamp(new Aquarium { City = "Reef & Co", Version = 2, VersionId = Guid.NewGuid() }, "Blue Hall");
            aquarium.Fish.Add(Stamp(new Fish { Fins = 5, Version = 1, VersionId = Guid.NewGuid() }, "Nemo"));
            var quiet = Stamp(new Fish { Fins = 7 }, "Dory");
            quiet.Changes.Clear(); // its text carries no Changes
            aquarium.Fish.Add(quiet);

            var zoo = Stamp(new Zoo { OnSiteAquarium = aquarium }, name);
            zoo.Animals.Add(Stamp(new Animal { Legs = 4 }, "Okapi"));
            zoo.Animals.Add(Stamp(new Fish { Fins = 3 }, "Wanda"));
            // A non-ASCII letter and double quotes here, angle brackets in AddressLine2 and an
            // ampersand in the aquarium's City all need escaping in XML or JSON.
            zoo.Animals.Add(Stamp(new Mammal { Arms = 2, Legs = 2, Version = 3, VersionId = Guid.NewGuid() }, "Zoë \"Kong\""));
            zoo.AddressLine1 = "1 Main St";
            zoo.AddressLine2 = "Gate <B>";
            zoo.City = "Springfield";
            zoo.State = "IL";
            zoo.Zip = "62701";
            zoo.PhoneNumber = "555-1234";
            zoo.Version = 4;
            zoo.VersionId = Guid.NewGuid();
            return zoo;
        }

        // IsEqual leaves out the address fields, Version and VersionId, so every scalar property is
        // compared as well; an empty Change value comes back from XML as null.
        static void AssertSame(ZooBase expected, ZooBase actual)
        {
            Assert.IsType(expected.GetType(), actual);
            Assert.True(expected.IsEqual(actual));
            foreach (var p in expected.GetType().GetProperties().Where(p => p.PropertyType.IsValueType || p.PropertyType == typeof(string)))
                Assert.Equal(p.GetValue(expected), p.GetValue(actual));
            Assert.Equal(expected.Changes.Select(c => (c.Key, c.OriginalValue ?? "", c.CurrentValue ?? "")),
                         actual.Changes.Select(c => (c.Key, c.OriginalValue ?? "", c.CurrentValue ?? "")));

            // Children are ordered as the exporter is expected to keep them: a zoo's aquarium
            // first and then its animals in list order, an aquarium's fish, and nothing for any
            // other type.
            IEnumerable<ZooBase> Children(ZooBase m) => m switch
            {
                Zoo z => new ZooBase[] { z.OnSiteAquarium }.Concat(z.Animals),
                Aquarium a => a.Fish,
                _ => Enumerable.Empty<ZooBase>(),
            };
            var got = Children(actual).ToList();
            // The counts are checked first because Zip stops at the shorter sequence and would
            // hide a missing or extra child.
            Assert.Equal(Children(expected).Count(), got.Count);
            foreach (var (e, a) in Children(expected).Zip(got)) AssertSame(e, a);
        }

        [Theory]
        [InlineData("xml")]
        [InlineData("json")]
        public void ZooRoundTripKeepsEveryLevelTypeAndChanges(string format)
        {
            // The current culture is swapped for one that reads dates day first, and it is put
            // back in finally so that a failed assert does not leave the changed culture for later
            // tests.
            var culture = CultureInfo.CurrentCulture;
            var dayFirst = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            dayFirst.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy"; // the dates must not depend on it
            CultureInfo.CurrentCulture = dayFirst;
            try
            {
                var exporter = ZooModelsFactory.GetExporter("zoo");
                var importer = ZooModelsFactory.GetImporter("zoo");
                var zoo = NewZoo("City Zoo");

                string text = format == "xml" ? exporter.ToXml(zoo) : exporter.ToJson(zoo);
                ZooBase back = format == "xml" ? importer.FromXml(text) : importer.FromJson(text);
                // Concatenating both LastError values checks both in one assert; either one being
                // non-empty fails it.
                Assert.Equal("", exporter.LastError + importer.LastError);
                AssertSame(zoo, back);

                var zoos = new List<ZooBase> { zoo, NewZoo("Second Zoo") };
                // The JSON collection takes its root name as an argument, while the XML collection
                // writes its own Zoos element.
                string many = format == "xml" ? exporter.ToCollectionXml(zoos) : exporter.ToCollectionJson(zoos, "Zoos");
                List<ZooBase> backs = format == "xml" ? importer.FromCollectionXml(many) : importer.FromCollectionJson(many, "Zoos").ToList();
                Assert.Equal("", exporter.LastError + importer.LastError);
                // Carriage returns are removed, so the check holds for either line-ending style.
                // XML must open with a tab-indented Zoo under Zoos, and JSON must open with a
                // brace, a tab and the quoted root name.
                Assert.StartsWith(format == "xml" ? "<Zoos>\n\t<Zoo>" : "{\t\"Zoos\":", many.Replace("\r", ""));
                Assert.Equal(2, backs.Count);
                AssertSame(zoos[0], backs[0]);
                AssertSame(zoos[1], backs[1]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RefusedOrMalformedGivesEmptyResultAndLastError()
        {
            var zoo = NewZoo("City Zoo");
            var exporter = ZooModelsFactory.GetExporter("zoo");
            // With XML export refused, both the single and the collection call return an empty
            // string and set LastError.
            exporter.CanExportXML = false;
            Assert.Equal("", exporter.ToXml(zoo));
            Assert.Equal("", exporter.ToCollectionXml(new[] { zoo }));
            Assert.NotEmpty(exporter.LastError);

            string json = ZooModelsFactory.GetExporter("zoo").ToJson(zoo);
            var importer = ZooModelsFactory.GetImporter("zoo");
            importer.CanImportJson = false;
            // A refused import still returns a Zoo, not null, but an empty one whose Id is
            // Guid.Empty.
            var refused = Assert.IsType<Zoo>(importer.FromJson(json));
            Assert.Equal(Guid.Empty, refused.Id);
            Assert.NotEmpty(importer.LastError);

            importer = ZooModelsFactory.GetImporter("zoo");
            // Text truncated mid-element and mid-value must yield an empty Zoo with no animals and
            // a LastError, not an exception.
            foreach (var bad in new Func<ZooBase>[] { () => importer.FromXml("<Zoo><Id>"), () => importer.FromJson("{\"id\": ") })
            {
                var empty = Assert.IsType<Zoo>(bad());
                Assert.NotEmpty(importer.LastError);
                Assert.Equal(Guid.Empty, empty.Id);
                Assert.Empty(empty.Animals);
            }
        }

        [Fact]
        public void JsonRoundTripKeepsBackslashQuotesAndNewline()
        {
            // Contains a backslash, double quotes, an ampersand, angle brackets and a newline,
            // which JSON must escape and unescape exactly.
            const string odd = "a\\b \"c\" & <d>\n";
            var zoo = NewZoo(odd); // the name's change carries it too
            zoo.City = odd;
            zoo.OnSiteAquarium.AddressLine1 = odd;
            var exporter = ZooModelsFactory.GetExporter("zoo");
            var importer = ZooModelsFactory.GetImporter("zoo");

            var back = importer.FromJson(exporter.ToJson(zoo));
            Assert.Equal("", exporter.LastError + importer.LastError);
            AssertSame(zoo, back);
        }

        [Fact]
        public void XmlWithDeclarationReadsTheRootElement()
        {
            var zoo = NewZoo("City Zoo");
            // Each model at every level goes through the exporter and importer for its own runtime
            // type name, Zoo, Aquarium, Animal, Fish or Mammal, and the importer must skip the XML
            // declaration and read the root element.
            foreach (var model in new ZooBase[] { zoo, zoo.OnSiteAquarium }.Concat(zoo.Animals))
            {
                string type = model.GetType().Name;
                var importer = ZooModelsFactory.GetImporter(type);
                var back = importer.FromXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + ZooModelsFactory.GetExporter(type).ToXml(model));
                Assert.Equal("", importer.LastError);
                AssertSame(model, back);
            }
        }

        [Fact]
        public void IsoUtcDateWithZoneIsRead()
        {
            // The Z suffix marks the time as UTC, and the importer is expected to give it back
            // converted to local time.
            var expected = new DateTime(2024, 3, 5, 14, 7, 8, 123, DateTimeKind.Utc).ToLocalTime();
            var importer = ZooModelsFactory.GetImporter("zoo");
            var fromXml = importer.FromXml("<Zoo><CreatedDate>2024-03-05T14:07:08.123Z</CreatedDate></Zoo>");
            Assert.Equal("", importer.LastError);
            Assert.Equal(expected, fromXml.CreatedDate);
            // JSON property names are read in camel case here, as "updatedDate" shows; the XML
            // element keeps the property's own name.
            var fromJson = importer.FromJson("{\"updatedDate\":\"2024-03-05T14:07:08.123Z\"}");
            Assert.Equal("", importer.LastError);
            Assert.Equal(expected, fromJson.UpdatedDate);
        }
    }
}
