/*
 * Reads Mammal objects from XML or JSON text, adding the arms count to the fields the parent
 * animal importer reads. The string entry points parse the text and pass the root element to the
 * node-level methods. The collection methods walk child nodes or array elements and return an
 * empty list as soon as one item reports an error. Problems are mostly reported through LastError
 * rather than thrown, so callers check LastError after each call. The change history from the base
 * parse is copied before mammal fields are assigned and put back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Xml;
using System.Web;
using Zoo.Models.Interfaces;

namespace Zoo.Models.Imports
{
    public class MammalImporter : AnimalImporter
    {
        public MammalImporter()
        {
            CanImportXML = true;
            LastError = "";
        }

        /// <summary>
        /// Takes the document element whatever its tag name is. A parse error, or an exception from
        /// the node overload, is caught: the blank Mammal created first is returned and the
        /// exception text goes into LastError.
        /// </summary>
        public override ZooBase FromXml(string xml)
        {
            Mammal mammal = new Mammal();

            LastError = string.Empty;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);

                if (doc.HasChildNodes)
                {
                    mammal = FromXml(doc.DocumentElement) as Mammal;
                }

            }
            catch(Exception ex)
            {
                LastError = $"Error importing xml for Mammal - {ex}";
            }

            return mammal;

        }
 
        

        /// <summary>
        /// This method has no try block. A non-numeric arms value makes Convert.ToInt32 throw, and
        /// only the string and collection overloads turn that into LastError.
        /// </summary>
        public override ZooBase FromXml(XmlNode node)
        {
            if (!CanImportXML)
            {
                LastError = "User doesn't have permission to import a Mammal via XML.";
                return new Mammal();
            }

            LastError = string.Empty;
            Animal baseObj = base.FromXml(node) as Animal;
            Mammal mammal = new Mammal(baseObj);
            // The copy is taken before Arms is assigned. Because Changes is replaced at the end,
            // any entry recorded during that assignment is dropped and only the base object's
            // history remains.
            var cachedChanges = new ObservableCollection<Change>(baseObj.Changes.ToList()); // save off the changes, so that setting props doesn't cause more changes.

            foreach (XmlNode childNode in node)
            {
                // Element names are lower-cased first, so <Arms> and <arms> both match. Unknown
                // elements are ignored, and an empty one leaves Arms at its default.
                switch (childNode.Name.ToLower())
                {
                    case "arms":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            mammal.Arms = Convert.ToInt32(childNode.InnerText);
                        }
                        break;

                }
            }

            mammal.Changes = cachedChanges; // replace the changes.

            return mammal;
        }

        public override List<ZooBase> FromCollectionXml(string xml)
        {

            // Accepts any root element name. Its children are the items, and a parse error leaves
            // an empty list and the message in LastError.
            LastError = string.Empty;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);

                if (doc.HasChildNodes)
                {
                    var rootNode = doc.DocumentElement;
                    if (rootNode != null)
                    {
                        return FromCollectionXml(rootNode);
                    }
                }

            }
            catch (Exception ex)
            {
                LastError = $"Error importing xml for Mammal - {ex}";
            }

            return new List<ZooBase>();

        }
 
        /// <summary>
        /// The result is all items or none: a child that yields null or leaves LastError set makes
        /// the whole result empty. An exception from a child is caught here instead, and the
        /// mammals added before it are returned along with the error text.
        /// </summary>
        public override List<ZooBase> FromCollectionXml(XmlNode rootNode)
        {
            List<ZooBase> mammals = new List<ZooBase>();

            LastError = string.Empty;
            try
            {
                if (rootNode != null && rootNode.HasChildNodes)
                {
                    foreach (XmlNode node in rootNode.ChildNodes)
                    {
                        var mammal = FromXml(node) as Mammal;
                        if (mammal == null || !string.IsNullOrWhiteSpace(LastError))
                        {
                            return new List<ZooBase>();
                        }
                        mammals.Add(mammal);
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = $"Error importing xml for Mammal - {ex}";
            }

            return mammals;
        }
        public override ZooBase FromJson(string json)
        {

            if (!CanImportJson)
            {
                LastError = "User doesn't have permission to import a Mammal via Json.";
                return new Mammal();
            }

            LastError = string.Empty;

            try
            {
                Animal baseObj = base.FromJson(json) as Animal;
                Mammal mammal = new Mammal(baseObj);
                var cachedChanges = new ObservableCollection<Change>(baseObj.Changes.ToList()); // save off the changes, so that setting props doesn't cause more changes.

                // The using declaration disposes the document when the method returns, after the
                // arms value has been read out of it.
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                // TryGetProperty is case-sensitive, so only "arms" matches. A number with a
                // fraction or outside the int range is skipped. A non-number such as the string
                // "4" makes TryGetInt32 throw, and the catch below handles it.
                if (root.TryGetProperty("arms", out JsonElement arms)) { int armsTemp; if (arms.TryGetInt32(out armsTemp)) mammal.Arms = armsTemp; }
                mammal.Changes = cachedChanges; // replace the changes.

                return mammal;
            }
            catch (Exception ex)
            {
                LastError = $"Error importing json for Mammal - {ex}";
                return new Mammal();

            }
        }

        /// <summary>
        /// Each array element is re-serialized with GetRawText and given to a fresh MammalImporter,
        /// so one element's LastError can't carry into the next. For example,
        /// {"Mammals":[{...},{...}]} with the default rootName gives two mammals. A missing root
        /// property gives an empty list with no error. A root value that isn't an array makes
        /// GetArrayLength throw into the catch.
        /// </summary>
        public override IEnumerable<ZooBase> FromCollectionJson(string json, string rootName = "Mammals")
        {
            LastError = string.Empty;

            if (!CanImportJson)
            {
                LastError = "User doesn't have permission to import a Mammal via Json.";
                return new List<ZooBase>();
            }

            try
            {
                List<Mammal> mammals = new List<Mammal>();

                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (root.TryGetProperty(rootName, out JsonElement returnArray))
                {
                            List<Mammal> objectList = new List<Mammal>();
                            for (var i = 0; i < returnArray.GetArrayLength(); i++)
                            {
                                var importer = new MammalImporter();
                                objectList.Add(importer.FromJson(returnArray[i].GetRawText()) as Mammal);
                                if(!string.IsNullOrWhiteSpace(importer.LastError))
                                {
                                    LastError = importer.LastError;
                                    return new List<Mammal>();
                                }
                            }
                            mammals = objectList;
                }
                return mammals;
            }
            catch (Exception ex)
            {
                LastError = $"Error importing json collection for Mammals - {ex}";
                return new List<ZooBase>();
            }
        }

    }
}
