/*
 * Extends the Animal import with the Fish-only fins count for XML and JSON. Each single-item
 * method first runs the AnimalImporter version on the same input, wraps the resulting Animal in a
 * new Fish and then reads fins. Collection methods call these single-item methods rather than the
 * Derived ones, so every entry becomes a Fish whatever type it names.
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
    /// The inherited Derived methods call FromXml and FromJson virtually, so on this class an
    /// untyped or "Animal"-typed entry comes back as a Fish.
    /// </summary>
    public class FishImporter : AnimalImporter
    {
        #region Constructors
        public FishImporter()
        {
            this.CanImportXML = true;
            this.LastError = "";
        }
        #endregion
        #region FromXml methods
        /// <summary>
        /// Returns a blank Fish on an empty document or on any exception, with the exception text
        /// in LastError.
        /// </summary>
        public override ZooBase FromXml(string xml)
        {
            Fish fish = new Fish();
            this.LastError = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                if (doc.HasChildNodes)
                {
                    fish = FromXml(doc.DocumentElement) as Fish;
                }
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing xml for " + typeof(Fish).Name + " - {0}", ex.ToString());
            }
            return fish;
        }
        /// <summary>
        /// base.FromXml is AnimalImporter's, which reads legs, modeltype, version and versionid
        /// from this same node; only fins is read here. Comment nodes are named "#comment" and fall
        /// through the switch like any other unknown name.
        /// </summary>
        public override ZooBase FromXml(XmlNode node)
        {
            if (!this.CanImportXML)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Fish).Name + " via XML.";
                return new Fish();
            }
            this.LastError = string.Empty;
            Animal baseObj = base.FromXml(node) as Animal;
            Fish obj = new Fish(baseObj);
            // The snapshot comes from the Animal, not the new Fish, so whatever the Fish
            // constructor or the fins assignment does to Changes is replaced by the Animal's
            // entries.
            var cachedChanges = new ObservableCollection<Change>(baseObj.Changes.ToList());
            // old reference, so we have to update
            foreach (XmlNode childNode in node)
            {
                switch (childNode.Name.ToLower())
                {
                    case "fins":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            // Non-numeric text throws, and this method has no catch.
                            obj.Fins = Convert.ToInt32(childNode.InnerText);
                        }
                        break;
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
                this.LastError = string.Format("Error importing xml for " + typeof(Fish).Name + " - {0}", ex.ToString());
            }
            return new List<ZooBase>();
        }
        /// <summary>
        /// Stops at the first child that fails and returns an empty list. An exception caught below
        /// instead returns the fish gathered so far, with LastError set.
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
                        Fish obj = FromXml(node) as Fish;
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
                this.LastError = string.Format("Error importing xml for " + typeof(Fish).Name + " - {0}", ex.ToString());
            }
            return objs;
        }
        #endregion

        #region FromJson methods
        /// <summary>
        /// base.FromJson runs on this same instance and catches its own errors, returning a blank
        /// Animal and leaving its message in LastError; nothing below clears it, so it stays set
        /// unless the catch replaces it. Fins must be a JSON number: 3.5 is skipped, while "3"
        /// throws and is reported by the catch.
        /// </summary>
        public override ZooBase FromJson(string json)
        {
            if (!this.CanImportJson)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Fish).Name + " via Json.";
                return new Fish();
            }
            this.LastError = string.Empty;
            try
            {
                Animal baseObj = base.FromJson(json) as Animal;
                Fish obj = new Fish(baseObj);
                var cachedChanges = new ObservableCollection<Change>(baseObj.Changes.ToList());
                using JsonDocument jsonDoc = JsonDocument.Parse(json); 
                var rootElement = jsonDoc.RootElement;

                if (rootElement.TryGetProperty("fins", out JsonElement finsProperty))
                {
                    if (finsProperty.TryGetInt32(out int finsVal))
                        obj.Fins = finsVal;
                }
                obj.Changes = cachedChanges;
                return obj;
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing json for " + typeof(Fish).Name + " - {0}", ex.ToString());
                return new Fish();
            }
        }
        /// <summary>
        /// The default input looks like {"Fishs":[{...}]}. Each element goes through FromJson and
        /// becomes a Fish without its modelType being read, and the first failing element empties
        /// the result.
        /// </summary>
        public override IEnumerable<ZooBase> FromCollectionJson(string json, string rootName = "Fishs")
        {
            this.LastError = string.Empty;
            if (!this.CanImportJson)
            {
                this.LastError = "User doesn't have permission to import a " + typeof(Fish).Name + " via Json.";
                return new List<ZooBase>();
            }

            try
            {
                var retList = new List<Fish>();
                using JsonDocument jsonDoc = JsonDocument.Parse(json);
                var rootElement = jsonDoc.RootElement;

                if (rootElement.TryGetProperty(rootName, out JsonElement objects))
                {
                    var innerList = new List<Fish>();
                    for (int i = 0; i < objects.GetArrayLength(); i++)
                    {
                        FishImporter importer = new FishImporter();
                        innerList.Add(importer.FromJson(objects[i].GetRawText()) as Fish);
                        if (!string.IsNullOrWhiteSpace(importer.LastError))
                        {
                            // had an error so bail
                            this.LastError = importer.LastError;
                            return new List<Fish>();
                        }
                    }
                    retList = innerList;
                }
                return retList;
            }
            catch (Exception ex)
            {
                this.LastError = string.Format("Error importing json collection for " + typeof(Fish).Name + "s - {0}", ex.ToString());
                return new List<ZooBase>();
            }
        }
        #endregion
    }
}
