/*
 * Reads Animal objects from XML or JSON, one at a time or as lists, and hands input that names a
 * more specific type to that type's importer. Most entry points report failure by putting a
 * message in LastError and returning a blank Animal or an empty list, though some parse outside
 * any try and let exceptions through. XML collections call FromXml(XmlNode) once per child
 * element, while JSON collections give each array element's raw text to a fresh importer. The
 * Derived methods read a type name, the ExportType attribute in XML or modelType in JSON, and
 * either import the input here or ask ZooModelsFactory for the importer of that name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Web;
using System.Xml;
using Zoo.Models.Interfaces;

namespace Zoo.Models.Imports
{
    /// <summary>
    /// FishImporter derives from this class and overrides FromXml and FromJson, so the calls these
    /// methods make to them reach the Fish versions when run on a FishImporter.
    /// </summary>
    public class AnimalImporter : ZooBaseImporter, IDerivedImporter
    {

        #region Constructors
        public AnimalImporter()
        {
            this.CanImportXML = true;
            this.LastError = "";
        }
        #endregion
        #region FromXml methods
        /// <summary>
        /// Returns the blank Animal created up front when the document has no nodes or when
        /// anything throws, with the exception text in LastError.
        /// </summary>
        public override ZooBase FromXml(string xml)
        {
            Animal animal = new Animal();
            this.LastError = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                if (doc.HasChildNodes)
                {
                    animal = FromXml(doc.DocumentElement) as Animal;
                }
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing xml for " + typeof(Animal).Name + " - {0}", ex.ToString());
            }
            return animal;
        }
        /// <summary>
        /// The common fields come from the base importer reading the same node, and the Animal
        /// elements are applied on top. Names are matched after lower-casing, so &lt;Legs&gt; and
        /// &lt;LEGS&gt; both set Legs, and an empty element leaves the value unchanged. There is no
        /// catch here, so exceptions go to the caller.
        /// </summary>
        public override ZooBase FromXml(XmlNode node)
        {
            if (!this.CanImportXML)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Animal).Name + " via XML.";
                return new Animal();
            }
            this.LastError = string.Empty;
            Animal obj = new Animal(base.FromXml(node));
            // Taken before any property is assigned; putting it back at the end means Changes
            // after import holds exactly these entries, whatever the assignments below do to it.
            var cachedChanges = new ObservableCollection<Change>(obj.Changes.ToList());
            // old reference, so we have to update
            foreach (XmlNode childNode in node)
            {
                // Comment nodes are skipped, and any element name not listed falls through the
                // switch and is ignored.
                if ((childNode.NodeType == XmlNodeType.Comment))
                {
                }
                else
                {
                    switch (childNode.Name.ToLower())
                    {
                        case "legs":
                            if (!string.IsNullOrEmpty(childNode.InnerText))
                            {
                                // Convert.ToInt32 throws on text such as "four" or "4.5", and the
                                // exception reaches the caller's catch.
                                obj.Legs = Convert.ToInt32(childNode.InnerText);
                            }
                            break;
                        case "modeltype":
                            if (!string.IsNullOrEmpty(childNode.InnerText))
                            {
                                // InnerText is already XML-unescaped and HtmlDecode removes a
                                // second level: <ModelType>A&amp;amp;B</ModelType> gives InnerText
                                // "A&amp;B" and ModelType "A&B".
                                obj.ModelType = HttpUtility.HtmlDecode(childNode.InnerText);
                            }
                            break;
                        case "version":
                            if (!string.IsNullOrEmpty(childNode.InnerText))
                            {
                                obj.Version = Convert.ToInt32(childNode.InnerText);
                            }
                            break;
                        case "versionid":
                            if (!string.IsNullOrEmpty(childNode.InnerText))
                            {
                                Guid gVal = System.Guid.Empty;
                                // Unlike version, a malformed value here does not throw; it is
                                // ignored and VersionId keeps what the base import set.
                                if (System.Guid.TryParse(childNode.InnerText, out gVal))
                                {
                                    obj.VersionId = gVal;
                                }
                            }
                            break;
                    }
                }
            }
            obj.Changes = cachedChanges;
            return obj;
        }
        public override List<ZooBase> FromCollectionXml(string xml)
        {
            this.LastError = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                if (doc.HasChildNodes)
                {
                    XmlElement root = doc.DocumentElement;
                    if (root != null)
                    {
                        return FromCollectionXml(root);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing xml for " + typeof(Animal).Name + " - {0}", ex.ToString());
            }
            return new List<ZooBase>();
        }
        /// <summary>
        /// FromXml sets LastError at the start of each call, so a message found after a call
        /// belongs to that child alone. The first child that fails discards everything collected so
        /// far. If an exception is caught instead, the animals added before it are returned along
        /// with the message.
        /// </summary>
        public override List<ZooBase> FromCollectionXml(XmlNode rootNode)
        {
            List<ZooBase> objs = new List<ZooBase>();
            this.LastError = string.Empty;
            try
            {
                if (rootNode != null && rootNode.HasChildNodes)
                {
                    foreach (XmlNode node in rootNode.ChildNodes)
                    {
                        Animal obj = FromXml(node) as Animal;
                        if (obj == null || !string.IsNullOrWhiteSpace(this.LastError))
                        {
                            // had an error so bail
                            return new List<ZooBase>();
                        }

                        objs.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing xml for " + typeof(Animal).Name + " - {0}", ex.ToString());
            }
            return objs;
        }
        #endregion

        #region FromJson methods
        /// <summary>
        /// JSON names are case-sensitive camelCase ("legs", "modelType", "version", "versionId"),
        /// unlike the XML element names. The base importer parses the same text for the common
        /// fields, and this method parses it again. Any exception gives a blank Animal with
        /// LastError set.
        /// </summary>
        public override ZooBase FromJson(string json)
        {
            if (!this.CanImportJson)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Animal).Name + " via Json.";
                return new Animal();
            }
            this.LastError = string.Empty;
            try
            {
                Animal obj = new Animal(base.FromJson(json));
                var cachedChanges = new ObservableCollection<Change>(obj.Changes.ToList());
                using JsonDocument jsonDoc = JsonDocument.Parse(json);
                var rootElement = jsonDoc.RootElement;

                if (rootElement.TryGetProperty("legs", out JsonElement legsProperty))
                {
                    // TryGetInt32 returns false for 4.5 or an out-of-range number, which leaves
                    // Legs unchanged. It throws for a non-number such as "4", and the catch below
                    // reports that.
                    if (legsProperty.TryGetInt32(out int legsVal))
                        obj.Legs = legsVal;
                }
                if (rootElement.TryGetProperty("modelType", out JsonElement modelTypeProperty)) obj.ModelType = HttpUtility.HtmlDecode(modelTypeProperty.GetString());
                if (rootElement.TryGetProperty("version", out JsonElement versionProperty))
                {
                    if (versionProperty.TryGetInt32(out int versionVal))
                        obj.Version = versionVal;
                }
                if (rootElement.TryGetProperty("versionId", out JsonElement versionIdProperty))
                {
                    // TryGetGuid throws for a non-string value; for a string that is not a GUID it
                    // returns false, and VersionId is left as it was.
                    if (versionIdProperty.TryGetGuid(out Guid gotGuid))
                        obj.VersionId = gotGuid;
                }
                obj.Changes = cachedChanges;
                return obj;
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing json for " + typeof(Animal).Name + " - {0}", ex.ToString());
                return new Animal();
            }
        }
        /// <summary>
        /// Expects an object with an array under rootName, e.g. {"Animals":[{...},{...}]}. A
        /// missing property gives an empty list with no error. A non-object root or a non-array
        /// value throws and is reported through LastError.
        /// </summary>
        public override IEnumerable<ZooBase> FromCollectionJson(string json, string rootName = "Animals")
        {
            this.LastError = string.Empty;
            if (!this.CanImportJson)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Animal).Name + " via Json.";
                return new List<ZooBase>();
            }

            try
            {
                var retList = new List<Animal>();
                using JsonDocument jsonDoc = JsonDocument.Parse(json);
                var rootElement = jsonDoc.RootElement;

                if (rootElement.TryGetProperty(rootName, out JsonElement objects))
                {
                    var innerList = new List<Animal>();
                    for (int i = 0; i < objects.GetArrayLength(); i++)
                    {
                        // A new importer per element keeps each element's LastError apart from
                        // this instance's. Its permission flags are those of a newly built
                        // AnimalImporter. On the first failure its message is copied here and the
                        // batch is dropped.
                        AnimalImporter importer = new AnimalImporter();
                        innerList.Add(importer.FromJson(objects[i].GetRawText()) as Animal);
                        if (!string.IsNullOrWhiteSpace(importer.LastError))
                        {
                            // had an error so bail
                            this.LastError = importer.LastError;
                            return new List<Animal>();
                        }
                    }
                    retList = innerList;
                }
                return retList;
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing json collection for " + typeof(Animal).Name + "s - {0}", ex.ToString());
                return new List<ZooBase>();
            }

        }
        #endregion

        #region DerivedFromXml methods
        /// <summary>
        /// The node's ExportType attribute picks the path. A missing or blank value imports through
        /// FromXml and forces ModelType to "Animal". "Animal" (case-sensitive) imports the same way
        /// but keeps the imported ModelType. Any other value, say "Fish", goes to
        /// ZooModelsFactory.GetImporter, and that importer's FromXml result is returned, or null if
        /// it is not an Animal.
        /// </summary>
        public virtual ZooBase DerivedFromXml(XmlNode node)
        {
            if (!this.CanImportXML)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Animal).Name + " via XML.";
                return new Animal();
            }
            this.LastError = string.Empty;
            var importExportType = string.Empty;
            // Attributes is null for nodes that are not elements, so such nodes take the no-type
            // path.
            if (node.Attributes != null)
            {
                var exportType = node.Attributes["ExportType"];
                if (exportType != null) importExportType = exportType.Value;
            }

            Animal retVal = null;
            if (string.IsNullOrWhiteSpace(importExportType))
            {
                retVal = FromXml(node) as Animal;
                retVal.ModelType = "Animal";
                importExportType = "Animal";
            }
            if (importExportType == typeof(Animal).Name)
            {
                if (retVal == null) retVal = FromXml(node) as Animal;
                return retVal;
            }

            IImporter typeImporter = ZooModelsFactory.GetImporter(importExportType);
            // Errors recorded by the factory's importer stay on that importer and are not copied
            // into this.LastError.
            return typeImporter.FromXml(node) as Animal;
        }
        /// <summary>
        /// Applies the same dispatch as the XmlNode overload to the root element. LoadXml sits
        /// outside any try, so malformed input throws XmlException to the caller.
        /// </summary>
        public virtual ZooBase DerivedFromXml(string xml)
        {
            if (!this.CanImportXML)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Animal).Name + " via XML.";
                return new Animal();
            }
            this.LastError = string.Empty;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            var rootNode = doc.DocumentElement;
            var importExportType = string.Empty;
            if (rootNode.Attributes != null)
            {
                var exportType = rootNode.Attributes["ExportType"];
                if (exportType != null) importExportType = exportType.Value;
            }

            Animal retVal = null;
            if (string.IsNullOrWhiteSpace(importExportType))
            {
                retVal = FromXml(rootNode) as Animal;
                retVal.ModelType = "Animal";
                importExportType = "Animal";
            }
            if (importExportType == typeof(Animal).Name)
            {
                if (retVal == null) retVal = FromXml(rootNode) as Animal;
                return retVal;
            }

            IImporter typeImporter = ZooModelsFactory.GetImporter(importExportType);
            return typeImporter.FromXml(rootNode) as Animal;
        }

        public virtual List<ZooBase> DerivedFromCollectionXml(string xml)
        {
            this.LastError = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                if (doc.HasChildNodes)
                {
                    XmlElement root = doc.DocumentElement;
                    if (root != null)
                    {
                        var objs = DerivedFromCollectionXml(root);
                        if (objs == null || !string.IsNullOrWhiteSpace(this.LastError))
                        {
                            return new List<ZooBase>();
                        }
                        return objs;
                    }
                }
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing xml for " + typeof(Animal).Name + " - {0}", ex.ToString());
            }
            return new List<ZooBase>();
        }
        /// <summary>
        /// Each child may carry its own ExportType, so the list can mix Animal subtypes. The first
        /// null result or error message returns an empty list.
        /// </summary>
        public virtual List<ZooBase> DerivedFromCollectionXml(XmlNode node)
        {
            List<ZooBase> objs = new List<ZooBase>();
            this.LastError = string.Empty;
            try
            {
                if (node != null)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        Animal obj = DerivedFromXml(childNode) as Animal;
                        if (obj == null || !string.IsNullOrWhiteSpace(this.LastError))
                        {
                            return new List<ZooBase>();
                        }

                        objs.Add(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing xml for " + typeof(Animal).Name + " - {0}", ex.ToString());
            }
            return objs;
        }
        /// <summary>
        /// Uses the JSON "modelType" property as the type name, with the same three cases as
        /// DerivedFromXml. The document is parsed outside any try, so malformed JSON throws here,
        /// while FromJson catches its own errors.
        /// </summary>
        public virtual ZooBase DerivedFromJson(string json)
        {
            if (!this.CanImportJson)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Animal).Name + " via Json.";
                return new Animal();
            }
            this.LastError = string.Empty;
            using JsonDocument jsonDoc = JsonDocument.Parse(json);
            var rootElement = jsonDoc.RootElement;
            string importExportType = string.Empty;
            if (rootElement.TryGetProperty("modelType", out JsonElement exportProp))
            {
                importExportType = exportProp.GetString();
            }
            Animal retVal = null;
            if (string.IsNullOrWhiteSpace(importExportType))
            {
                retVal = FromJson(json) as Animal;
                retVal.ModelType = "Animal";
                importExportType = "Animal";
            }
            if (importExportType == typeof(Animal).Name)
            {
                if (retVal == null) retVal = FromJson(json) as Animal;
                return retVal;
            }

            IImporter typeImporter = ZooModelsFactory.GetImporter(importExportType);
            return typeImporter.FromJson(json) as Animal;
        }

        /// <summary>
        /// Each element goes through DerivedFromJson, so elements can name different subtypes.
        /// retList is assigned only after every element succeeds, so an exception partway through
        /// still returns an empty list, with LastError set.
        /// </summary>
        public virtual IEnumerable<ZooBase> DerivedFromCollectionJson(string json, string rootName = "Animals")
        {
            var retList = new List<Animal>();

            this.LastError = string.Empty;

            try
            {
                using JsonDocument jsonDoc = JsonDocument.Parse(json);
                var rootElement = jsonDoc.RootElement;

                if (rootElement.TryGetProperty(rootName, out JsonElement objects))
                {
                    var innerList = new List<Animal>();
                    for (int i = 0; i < objects.GetArrayLength(); i++)
                    {
                        AnimalImporter importer = new AnimalImporter();
                        innerList.Add(importer.DerivedFromJson(objects[i].GetRawText()) as Animal);
                        if (!string.IsNullOrWhiteSpace(importer.LastError))
                        {
                            this.LastError = importer.LastError;
                            return new List<Animal>();
                        }
                    }
                    retList = innerList;
                }
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing json for " + typeof(Animal).Name + " - {0}", ex.ToString());
            }
            return retList;
        }
        #endregion
    }
}
