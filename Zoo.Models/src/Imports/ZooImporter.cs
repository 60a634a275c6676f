/*
 * Builds Zoo objects from XML or JSON. The ZooBase importer first fills the common fields, then
 * this code reads the address, phone, version and nested data. The on-site aquarium and the animal
 * list go to separate importers. Any error they report is copied into this importer's LastError
 * and answered with a blank Zoo. The string overloads parse and forward to the node-level methods,
 * and the collection overloads process items in turn, returning an empty list as soon as one
 * fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.Json;
using System.Xml;
using System.Text;
using System.Web;
using Zoo.Models.Interfaces;

namespace Zoo.Models.Imports
{
    public class ZooImporter : ZooBaseImporter
    {
        public ZooImporter()
        {
            CanImportXML = true;
            LastError = "";
        }

        /// <summary>
        /// Takes the document element whatever its name, unlike the base overload, which requires a
        /// ZooBase root. Parse errors and exceptions thrown by the node overload are caught into
        /// LastError, and the blank Zoo is returned.
        /// </summary>
        public override ZooBase FromXml(string xml)
        {
            Zoo zoo = new Zoo();

            LastError = string.Empty;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);

                if (doc.HasChildNodes)
                {
                    zoo = FromXml(doc.DocumentElement) as Zoo;
                }

            }
            catch(Exception ex)
            {
                LastError = $"Error importing xml for Zoo - {ex}";
            }

            return zoo;

        }
 
        

        /// <summary>
        /// Permission is checked here before the base call, so a denied import gets a Zoo-specific
        /// message. The base call then clears LastError again and reads the common fields and
        /// Changes.
        /// </summary>
        public override ZooBase FromXml(XmlNode node)
        {
            if (!CanImportXML)
            {
                LastError = "User doesn't have permission to import a Zoo via XML.";
                return new Zoo();
            }

            LastError = string.Empty;
            Zoo zoo = new Zoo(base.FromXml(node));
            // Built from zoo.Changes right after construction and before any zoo property below is
            // assigned.
            var cachedChanges = new ObservableCollection<Change>(zoo.Changes.ToList()); // save off the changes, so that setting props doesn't cause more changes.

            foreach (XmlNode childNode in node)
            {
                // Comments are skipped before the switch. Other unknown elements just fall through
                // it.
                if(childNode.NodeType == XmlNodeType.Comment)
                {
                    continue;
                }
                
                switch (childNode.Name.ToLower())
                {
                    case "onsiteaquarium":
                        // A fresh AquariumImporter keeps its LastError separate. A failure there
                        // aborts with a blank Zoo, and the error copied into this LastError also
                        // makes the collection loop stop.
                        var onSiteAquariumImporter =  new AquariumImporter();
                        zoo.OnSiteAquarium = onSiteAquariumImporter.FromXml(childNode) as Aquarium ;
                        if(!string.IsNullOrWhiteSpace(onSiteAquariumImporter.LastError))
                        {
                            LastError = onSiteAquariumImporter.LastError;
                            return new Zoo();
                        }
                        break;
                    case "animals":
                        var animalImporter =  new AnimalImporter();
                        // Cast<Animal> throws if the collection importer returns anything that
                        // isn't an Animal. Nothing here catches that, so it reaches the catch in
                        // the string or collection overload.
                        zoo.Animals = new ObservableCollection<Animal>(animalImporter.DerivedFromCollectionXml(childNode).Cast<Animal>().ToList());
                        if(!string.IsNullOrWhiteSpace(animalImporter.LastError))
                        {
                            LastError = animalImporter.LastError;
                            return new Zoo();
                        }
                        break;
                    case "addressline1":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zoo.AddressLine1 = HttpUtility.HtmlDecode(childNode.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                        }
                        break;
                    case "addressline2":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zoo.AddressLine2 = HttpUtility.HtmlDecode(childNode.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                        }
                        break;
                    case "city":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zoo.City = HttpUtility.HtmlDecode(childNode.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                        }
                        break;
                    case "state":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zoo.State = HttpUtility.HtmlDecode(childNode.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                        }
                        break;
                    case "zip":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zoo.Zip = HttpUtility.HtmlDecode(childNode.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                        }
                        break;
                    case "phonenumber":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zoo.PhoneNumber = HttpUtility.HtmlDecode(childNode.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                        }
                        break;
                    case "version":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            // Convert.ToInt32 throws on text that isn't an integer, such as "1.5",
                            // and this method doesn't catch it.
                            zoo.Version = Convert.ToInt32(childNode.InnerText);
                        }
                        break;
                    case "versionid":
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            Guid guid = Guid.Empty;
                            // A version id that doesn't parse is ignored, and VersionId keeps its
                            // current value.
                            if (Guid.TryParse(childNode.InnerText, out guid))
                            {
                                zoo.VersionId = guid;
                            }
                        }
                        break;

                }
            }

            // Placed after the loop so that anything recorded while the properties above were set
            // is discarded in favour of the base history.
            zoo.Changes = cachedChanges; // replace the changes.

            return zoo;
        }

        /// <summary>
        /// Accepts any root element name; each child of the root is read as one zoo.
        /// </summary>
        public override List<ZooBase> FromCollectionXml(string xml)
        {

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
                LastError = $"Error importing xml for Zoo - {ex}";
            }

            return new List<ZooBase>();

        }
 
        /// <summary>
        /// The result is all items or none: any child that yields null or leaves LastError set
        /// returns an empty list. An exception is caught instead, and the zoos gathered so far are
        /// still returned with the error text.
        /// </summary>
        public override List<ZooBase> FromCollectionXml(XmlNode rootNode)
        {
            List<ZooBase> zoos = new List<ZooBase>();

            LastError = string.Empty;
            try
            {
                if (rootNode != null && rootNode.HasChildNodes)
                {
                    foreach (XmlNode node in rootNode.ChildNodes)
                    {
                        var zoo = FromXml(node) as Zoo;
                        if (zoo == null || !string.IsNullOrWhiteSpace(LastError))
                        {
                            return new List<ZooBase>();
                        }
                        zoos.Add(zoo);
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = $"Error importing xml for Zoo - {ex}";
            }

            return zoos;
        }
        /// <summary>
        /// The text is parsed once by the base FromJson for the common fields and again here for
        /// the zoo fields. Keys are case-sensitive camel-case names.
        /// </summary>
        public override ZooBase FromJson(string json)
        {

            if (!CanImportJson)
            {
                LastError = "User doesn't have permission to import a Zoo via Json.";
                return new Zoo();
            }

            LastError = string.Empty;

            try
            {
                // If the base parse fails, it sets LastError and returns a blank ZooBase, and the
                // zoo fields below are still read from the same text.
                Zoo zoo = new Zoo(base.FromJson(json));
                var cachedChanges = new ObservableCollection<Change>(zoo.Changes.ToList()); // save off the changes, so that setting props doesn't cause more changes.

                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (root.TryGetProperty("onSiteAquarium", out JsonElement onSiteAquarium)) 
                {
                    var onSiteAquariumImporter = new AquariumImporter();
                    // GetRawText passes the nested object as standalone JSON, which the aquarium
                    // importer parses itself.
                    zoo.OnSiteAquarium = onSiteAquariumImporter.FromJson(onSiteAquarium.GetRawText()) as Aquarium;
                    if(!string.IsNullOrWhiteSpace(onSiteAquariumImporter.LastError))
                    {
                        LastError =  onSiteAquariumImporter.LastError;
                        return new Zoo();
                    }
                }
                if (root.TryGetProperty("animals", out JsonElement animalsArray))
                {
                    var objectList = new ObservableCollection<Animal>();
                    // Each animal gets a fresh AnimalImporter. The first one that reports an error
                    // discards the partial list and returns a blank Zoo, so Animals is replaced
                    // only when every element succeeds.
                    for (var i = 0; i < animalsArray.GetArrayLength(); i++)
                    {
                        var importer = new AnimalImporter();
                        objectList.Add(importer.DerivedFromJson(animalsArray[i].GetRawText()) as Animal);
                        if(!string.IsNullOrWhiteSpace(importer.LastError))
                        {
                            LastError =  importer.LastError;
                            return new Zoo();
                        }
                    }
                    zoo.Animals = objectList;
                }
                // GetString throws for a non-string value, such as a zip given as a number, and
                // that sends the whole import to the catch.
                if (root.TryGetProperty("addressLine1", out JsonElement addressLine1)) zoo.AddressLine1 = HttpUtility.HtmlDecode(addressLine1.GetString());
                if (root.TryGetProperty("addressLine2", out JsonElement addressLine2)) zoo.AddressLine2 = HttpUtility.HtmlDecode(addressLine2.GetString());
                if (root.TryGetProperty("city", out JsonElement city)) zoo.City = HttpUtility.HtmlDecode(city.GetString());
                if (root.TryGetProperty("state", out JsonElement state)) zoo.State = HttpUtility.HtmlDecode(state.GetString());
                if (root.TryGetProperty("zip", out JsonElement zip)) zoo.Zip = HttpUtility.HtmlDecode(zip.GetString());
                if (root.TryGetProperty("phoneNumber", out JsonElement phoneNumber)) zoo.PhoneNumber = HttpUtility.HtmlDecode(phoneNumber.GetString());
                // A fractional or out-of-range version is skipped, while a version given as a
                // string throws into the catch.
                if (root.TryGetProperty("version", out JsonElement version)) { int versionTemp; if (version.TryGetInt32(out versionTemp)) zoo.Version = versionTemp; }
                if (root.TryGetProperty("versionId", out JsonElement versionId)) { Guid versionIdTemp; if (versionId.TryGetGuid(out versionIdTemp)) zoo.VersionId = versionIdTemp; }
                zoo.Changes = cachedChanges; // replace the changes.

                return zoo;
            }
            catch (Exception ex)
            {
                LastError = $"Error importing json for Zoo - {ex}";
                return new Zoo();

            }
        }

        /// <summary>
        /// The default root property is "Zoos", and each element goes through a fresh ZooImporter.
        /// For example, {"Zoos":[a,b]} where b fails yields an empty list, with b's error in
        /// LastError.
        /// </summary>
        public override IEnumerable<ZooBase> FromCollectionJson(string json, string rootName = "Zoos")
        {
            LastError = string.Empty;

            if (!CanImportJson)
            {
                LastError = "User doesn't have permission to import a Zoo via Json.";
                return new List<ZooBase>();
            }

            try
            {
                List<Zoo> zoos = new List<Zoo>();

                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (root.TryGetProperty(rootName, out JsonElement returnArray))
                {
                            List<Zoo> objectList = new List<Zoo>();
                            for (var i = 0; i < returnArray.GetArrayLength(); i++)
                            {
                                var importer = new ZooImporter();
                                objectList.Add(importer.FromJson(returnArray[i].GetRawText()) as Zoo);
                                if(!string.IsNullOrWhiteSpace(importer.LastError))
                                {
                                    LastError = importer.LastError;
                                    return new List<Zoo>();
                                }
                            }
                            zoos = objectList;
                }
                return zoos;
            }
            catch (Exception ex)
            {
                LastError = $"Error importing json collection for Zoos - {ex}";
                return new List<ZooBase>();
            }
        }

    }
}
