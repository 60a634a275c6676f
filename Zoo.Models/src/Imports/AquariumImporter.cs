/*
 * Reads Aquarium objects, with their address fields and the fish they contain, from XML or JSON,
 * one at a time or as lists. Each fish goes to a new FishImporter's Derived method, so a fish
 * entry can name a more specific type. The first fish that fails makes the whole aquarium import
 * return a blank Aquarium carrying that fish's error. Collection methods call the single-item
 * methods in turn, check LastError between calls and drop the batch on the first error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Web;
using System.Xml;

namespace Zoo.Models.Imports
{
    /// <summary>
    /// Derives from ZooBaseImporter rather than AnimalImporter and has no Derived methods of its
    /// own.
    /// </summary>
    public class AquariumImporter : ZooBaseImporter
    {
        #region Constructors
        public AquariumImporter()
        {
            this.CanImportXML = true;
            this.LastError = "";
        }
        #endregion
        #region FromXml methods
        /// <summary>
        /// Returns a blank Aquarium when the document has no nodes or when anything throws, with
        /// the exception text in LastError.
        /// </summary>
        public override ZooBase FromXml(string xml)
        {
            Aquarium aquarium = new Aquarium();
            this.LastError = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                if (doc.HasChildNodes)
                {
                    aquarium = FromXml(doc.DocumentElement) as Aquarium;
                }
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing xml for " + typeof(Aquarium).Name + " - {0}", ex.ToString());
            }
            return aquarium;
        }
        /// <summary>
        /// The common fields come from the base importer reading the same node. Elements are
        /// matched after lower-casing, so &lt;City&gt; and &lt;CITY&gt; are equal. Empty elements
        /// leave the field unchanged, and unknown names are ignored. There is no catch here.
        /// </summary>
        public override ZooBase FromXml(XmlNode node)
        {
            if (!this.CanImportXML)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Aquarium).Name + " via XML.";
                return new Aquarium();
            }
            this.LastError = string.Empty;
            Aquarium obj = new Aquarium(base.FromXml(node));
            // Taken before any assignment; restoring it at the end makes Changes after import
            // equal to what the base import produced.
            var cachedChanges = new ObservableCollection<Change>(obj.Changes.ToList());
            // old reference, so we have to update
            foreach (XmlNode childNode in node)
            {
                if ((childNode.NodeType == XmlNodeType.Comment))
                {
                    continue;
                }

                switch (childNode.Name.ToLower())
                {
                    // Each child of this element is one fish, passed whole to
                    // FishImporter.DerivedFromXml, which reads that child's ExportType to choose
                    // the importer. Fish are appended to the collection the new Aquarium already
                    // has, so several of these elements add up.
                    case "fish":
                        foreach (XmlNode refNode in childNode)
                        {
                            FishImporter importer = new FishImporter();
                            var fish = importer.DerivedFromXml(refNode) as Fish;
                            // A single failing fish discards the partly built aquarium: its
                            // message becomes this importer's LastError, and a blank Aquarium is
                            // returned.
                            if (!string.IsNullOrWhiteSpace(importer.LastError))
                            {
                                this.LastError = importer.LastError;
                                return new Aquarium();
                            }
                            obj.Fish.Add(fish);
                        }
                        break;
                    case "addressline1":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            // InnerText is already XML-unescaped and HtmlDecode removes a second
                            // level, so text written as 1 &amp;amp; 2 becomes "1 & 2".
                            obj.AddressLine1 = HttpUtility.HtmlDecode(childNode.InnerText);
                        }
                        break;
                    case "addressline2":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            obj.AddressLine2 = HttpUtility.HtmlDecode(childNode.InnerText);
                        }
                        break;
                    case "city":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            obj.City = HttpUtility.HtmlDecode(childNode.InnerText);
                        }
                        break;
                    case "state":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            obj.State = HttpUtility.HtmlDecode(childNode.InnerText);
                        }
                        break;
                    case "zip":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            obj.Zip = HttpUtility.HtmlDecode(childNode.InnerText);
                        }
                        break;
                    case "phonenumber":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            obj.PhoneNumber = HttpUtility.HtmlDecode(childNode.InnerText);
                        }
                        break;
                    case "version":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            // Non-numeric text throws here, and the string overload or the
                            // collection method records it.
                            obj.Version = Convert.ToInt32(childNode.InnerText);
                        }
                        break;
                    case "versionid":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            Guid gVal = System.Guid.Empty;
                            // A malformed GUID is ignored, and VersionId keeps the value from the
                            // base import.
                            if (System.Guid.TryParse(childNode.InnerText, out gVal))
                            {
                                obj.VersionId = gVal;
                            }
                        }
                        break;
                }
            }
            obj.Changes = cachedChanges;
            return obj;
        }
        /// <summary>
        /// Imports the root element's children as aquariums; parse failures are caught and give an
        /// empty list.
        /// </summary>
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
                this.LastError = string.Format("Error importing xml for " + typeof(Aquarium).Name + " - {0}", ex.ToString());
            }
            return new List<ZooBase>();
        }
        /// <summary>
        /// Stops at the first aquarium that leaves LastError set, including one that failed because
        /// of a fish, and returns an empty list. An exception caught below instead returns the
        /// aquariums gathered so far, with the message.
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
                        Aquarium obj = FromXml(node) as Aquarium;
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
                this.LastError = string.Format("Error importing xml for " + typeof(Aquarium).Name + " - {0}", ex.ToString());
            }
            return objs;
        }
        #endregion

        #region FromJson methods
        /// <summary>
        /// JSON names are case-sensitive camelCase ("fish", "addressLine1", "phoneNumber" and so
        /// on). The "fish" value must be an array, and each element goes to a new FishImporter's
        /// DerivedFromJson, which dispatches on that element's modelType. Unlike the XML path, the
        /// built list replaces obj.Fish instead of adding to it. Any exception gives a blank
        /// Aquarium with LastError set.
        /// </summary>
        public override ZooBase FromJson(string json)
        {
            if (!this.CanImportJson)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Aquarium).Name + " via Json.";
                return new Aquarium();
            }
            this.LastError = string.Empty;
            try
            {
                Aquarium obj = new Aquarium(base.FromJson(json));
                var cachedChanges = new ObservableCollection<Change>(obj.Changes.ToList());
                using JsonDocument jsonDoc = JsonDocument.Parse(json);
                var rootElement = jsonDoc.RootElement;

                if (rootElement.TryGetProperty("fish", out JsonElement fishProperty))
                {
                    var innerList = new ObservableCollection<Fish>();
                    for (int i = 0; i < fishProperty.GetArrayLength(); i++)
                    {
                        FishImporter importer = new FishImporter();
                        innerList.Add(importer.DerivedFromJson(fishProperty[i].GetRawText()) as Fish);
                        // The fish is added before its error is checked, but on failure the
                        // partial list is dropped together with the aquarium.
                        if (!string.IsNullOrWhiteSpace(importer.LastError))
                        {
                            // had an error so bail
                            this.LastError = importer.LastError;
                            return new Aquarium();
                        }
                    }
                    obj.Fish = innerList;
                }
                if (rootElement.TryGetProperty("addressLine1", out JsonElement addressLine1Property)) obj.AddressLine1 = HttpUtility.HtmlDecode(addressLine1Property.GetString());
                if (rootElement.TryGetProperty("addressLine2", out JsonElement addressLine2Property)) obj.AddressLine2 = HttpUtility.HtmlDecode(addressLine2Property.GetString());
                if (rootElement.TryGetProperty("city", out JsonElement cityProperty)) obj.City = HttpUtility.HtmlDecode(cityProperty.GetString());
                if (rootElement.TryGetProperty("state", out JsonElement stateProperty)) obj.State = HttpUtility.HtmlDecode(stateProperty.GetString());
                if (rootElement.TryGetProperty("zip", out JsonElement zipProperty)) obj.Zip = HttpUtility.HtmlDecode(zipProperty.GetString());
                if (rootElement.TryGetProperty("phoneNumber", out JsonElement phoneNumberProperty)) obj.PhoneNumber = HttpUtility.HtmlDecode(phoneNumberProperty.GetString());
                if (rootElement.TryGetProperty("version", out JsonElement versionProperty))
                {
                    // TryGetInt32 leaves Version unchanged for 2.5 or an out-of-range number, and
                    // throws for a non-number such as "2", which the catch reports.
                    if (versionProperty.TryGetInt32(out int versionVal))
                        obj.Version = versionVal;
                }
                if (rootElement.TryGetProperty("versionId", out JsonElement versionIdProperty))
                {
                    if (versionIdProperty.TryGetGuid(out Guid gotGuid))
                        obj.VersionId = gotGuid;
                }
                obj.Changes = cachedChanges;
                return obj;
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing json for " + typeof(Aquarium).Name + " - {0}", ex.ToString());
                return new Aquarium();
            }
        }
        /// <summary>
        /// The default input looks like {"Aquariums":[...]}. A missing property returns an empty
        /// list with no error, and the first element whose fresh importer reports an error empties
        /// the result and copies that error here.
        /// </summary>
        public override IEnumerable<ZooBase> FromCollectionJson(string json, string rootName = "Aquariums")
        {
            this.LastError = string.Empty;
            if (!this.CanImportJson)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Aquarium).Name + " via Json.";
                return new List<ZooBase>();
            }

            try
            {
                var retList = new List<Aquarium>();
                using JsonDocument jsonDoc = JsonDocument.Parse(json);
                var rootElement = jsonDoc.RootElement;

                if (rootElement.TryGetProperty(rootName, out JsonElement objects))
                {
                    var innerList = new List<Aquarium>();
                    for (int i = 0; i < objects.GetArrayLength(); i++)
                    {
                        AquariumImporter importer = new AquariumImporter();
                        innerList.Add(importer.FromJson(objects[i].GetRawText()) as Aquarium);
                        if (!string.IsNullOrWhiteSpace(importer.LastError))
                        {
                            // had an error so bail
                            this.LastError = importer.LastError;
                            return new List<Aquarium>();
                        }
                    }
                    retList = innerList;
                }
                return retList;
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing json collection for " + typeof(Aquarium).Name + "s - {0}", ex.ToString());
                return new List<ZooBase>();
            }

        }
        #endregion
    }
}
