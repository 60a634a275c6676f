/*
 * Turns XML or JSON text into ZooBase objects, reading the id, name, created and updated stamps,
 * and the change history that ZooImporter builds on through its base calls. The string overloads
 * parse the text and pass a node to the node overload. The collection overloads loop over children
 * or array items and return an empty list at the first item that reports an error. Failures are
 * mostly reported through LastError rather than thrown. CanImportXML and CanImportJson gate the
 * node and JSON entry points.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Web;
using System.Xml;
using System.Text.Json;
using Zoo.Models.Interfaces;

namespace Zoo.Models.Imports
{
    public class ZooBaseImporter : IImporter
    {
        /// <summary>
        /// Backs LastError. It is reset to empty at the start of most calls, so it describes only
        /// the latest operation on this instance.
        /// </summary>
        private string _lastError;
        /// <summary>
        /// Checked only at the top of FromXml(XmlNode). The other XML overloads are affected only
        /// when they reach that method.
        /// </summary>
        public bool CanImportXML 
        {
            get
            {
                return _canImportXML;
            }
            set
            {
                if(_canImportXML != value)
                {
                    _canImportXML = value; // volatile, no need to call the OnPropertyChanged method for a private variable/property combination.
                }
            }
        }

        /// <summary>
        /// Defaults to true, and the constructor sets it true again.
        /// </summary>
        private bool _canImportXML = true;
 
        /// <summary>
        /// Checked at the top of FromJson and FromCollectionJson. When it is false they return a
        /// blank ZooBase or an empty list, with the permission message in LastError.
        /// </summary>
        public bool CanImportJson 
        {
            get
            {
                return _canImportJson;
            }
            set
            {
                if(_canImportJson != value)
                {
                    _canImportJson = value; // volatile, no need to call the OnPropertyChanged method for a private variable/property combination.
                }
            }
        }

        /// <summary>
        /// Defaults to true. The constructor doesn't set it, so a new importer may import JSON
        /// until this is set to false.
        /// </summary>
        private bool _canImportJson = true;
 
        /// <summary>
        /// An empty string means the last call succeeded. The collection loops and nested importers
        /// test it with IsNullOrWhiteSpace after each call.
        /// </summary>
        public string LastError
        {
            get
            {
                return _lastError;// volatile, no need to call the OnPropertyChanged method for a private variable/property combination.
            }
            set
            {
                if(_lastError != value)
                {
                    _lastError = value;
                }
            }
        }

        public ZooBaseImporter()
        {
            CanImportXML = true;
            LastError = "";
        }
        /// <summary>
        /// Requires the root element to be named exactly ZooBase, because XPath matching is
        /// case-sensitive. Any other root returns the blank ZooBase with no error. Malformed XML is
        /// caught and its exception text is stored in LastError.
        /// </summary>
        public virtual ZooBase FromXml(string xml)
        {
            ZooBase zooBase = new ZooBase();

            LastError = string.Empty;
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(xml);

                if (doc.HasChildNodes)
                {
                    var rootNode = doc.SelectSingleNode($"/{nameof(ZooBase)}");
                    if (rootNode != null)
                    {
                        zooBase = FromXml(rootNode);
                    }
                }
            }
            catch(Exception ex)
            {
                LastError = $"Error importing xml for ZooBase - {ex}";
            }

            return zooBase;
        }

        /// <summary>
        /// Starts from a new ZooBase and copies in each recognised child element. There is no try
        /// block, so an unparsable date throws to the caller; the string and collection overloads
        /// catch it.
        /// </summary>
        public virtual ZooBase FromXml(XmlNode node)
        {

            if (!CanImportXML)
            {
                LastError = "User doesn't have permission to import a ZooBase via XML.";
                return new ZooBase();
            }

            LastError = string.Empty;
            ZooBase zooBase = new ZooBase();
            ObservableCollection<Change> changes = new ObservableCollection<Change>();

            foreach (XmlNode childNode in node) 
            {
                // Names are compared lower-cased, so element case doesn't matter. Unrecognised
                // elements are ignored, and empty ones keep the ZooBase defaults.
                switch (childNode.Name.ToLower())
                {
                    case "id":
                    {
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            Guid guid = Guid.Empty;
                            // A value that isn't a GUID is skipped without setting an error,
                            // leaving Id unchanged.
                            if(Guid.TryParse(childNode.InnerText, out guid))
                            {
                                zooBase.Id = guid;
                            }
                        }
                        break;
                    }
                    case "name":
                    {
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zooBase.Name = HttpUtility.HtmlDecode(childNode.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                        }
                        break;
                    }
                    case "createddate":
                    {
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            // AdjustToUniversal converts an offset time to UTC, and
                            // ConvertTimeFromUtc then shifts it to this machine's zone. For
                            // example, 12:00+02:00 becomes 10:00 UTC, then 11:00 on a machine at
                            // UTC+1.
                            zooBase.CreatedDate = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(childNode.InnerText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal),TimeZoneInfo.Local); // times should be saved as Utc and let's us localize the time.
                        }
                        break;
                    }
                    case "createdby":
                    {
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zooBase.CreatedBy = HttpUtility.HtmlDecode(childNode.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                        }
                        break;
                    }
                    case "updateddate":
                    {
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zooBase.UpdatedDate = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(childNode.InnerText, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal),TimeZoneInfo.Local); // times should be saved as Utc and let's us localize the time.
                        }
                        break;
                    }
                    case "updatedby":
                    {
                        if (!string.IsNullOrEmpty(childNode.InnerText))
                        {
                            zooBase.UpdatedBy = HttpUtility.HtmlDecode(childNode.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                        }
                        break;
                    }
                    case "changes":
                    {
                        // With tracking off, the stored history is skipped entirely and Changes
                        // ends up as an empty collection.
                        if(Change.TrackingOff) 
                        {
                            break;
                        }
                        
                        // Each non-comment child becomes one Change, even if it has none of the
                        // expected sub-elements. An empty change element therefore still adds a
                        // blank entry.
                        foreach (XmlNode item in childNode) 
                        {
                            if(item.NodeType == XmlNodeType.Comment)
                            {
                                continue;
                            }

                            Change cachedChange = new Change();
                            foreach (XmlNode itemChild in item)
                            {
                                switch (itemChild.Name.ToLower())
                                {
                                    case "key":
                                    {
                                        if (!string.IsNullOrEmpty(itemChild.InnerText))
                                        {
                                            // Key is stored as written, unlike the two values
                                            // below, which are HTML-decoded.
                                            cachedChange.Key = itemChild.InnerText;
                                        }
                                        break;
                                    }
                                    case "originalvalue":
                                    {
                                        if (!string.IsNullOrEmpty(itemChild.InnerText))
                                        {
                                            cachedChange.OriginalValue = HttpUtility.HtmlDecode(itemChild.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                                        }
                                        break;
                                    }
                                    case "currentvalue":
                                    {
                                        if (!string.IsNullOrEmpty(itemChild.InnerText))
                                        {
                                            cachedChange.CurrentValue = HttpUtility.HtmlDecode(itemChild.InnerText); // it is expected that the string will be encoded if it has html entities because xml reserved chars.
                                        }
                                        break;
                                    }
                                    
                                }
                            }

                            changes.Add(cachedChange);
                        }

                        break;
                    }
                }
            }

            // Assigned even when no changes element was present, so on this path Changes is always
            // a new collection, possibly empty.
            zooBase.Changes = changes; 

            return zooBase;
        }

        /// <summary>
        /// Unlike FromXml(string), accepts any root element name; its children are the items. A
        /// parse error leaves an empty list and the message in LastError.
        /// </summary>
        public virtual List<ZooBase> FromCollectionXml(string xml)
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
                LastError = $"Error importing xml for ZooBase - {ex}";
            }

            return new List<ZooBase>();

        }
 
        /// <summary>
        /// The result is all items or none: the first child that returns null or sets LastError
        /// makes the method return an empty list. An exception from a child, such as a bad date, is
        /// caught here instead, and the items added before it are returned with the error text.
        /// </summary>
        public virtual List<ZooBase> FromCollectionXml(XmlNode rootNode)
        {
            List<ZooBase> zooBases = new List<ZooBase>();

            LastError = string.Empty;
            try
            {
                if (rootNode != null && rootNode.HasChildNodes)
                {
                    foreach (XmlNode node in rootNode.ChildNodes)
                    {
                        var zooBase = FromXml(node);
                        if (zooBase == null || !string.IsNullOrWhiteSpace(LastError))
                        {
                            return new List<ZooBase>();
                        }
                        zooBases.Add(zooBase);
                    }
                }
            }
            catch (Exception ex)
            {
                LastError = $"Error importing xml for ZooBase - {ex}";
            }

            return zooBases;
        }
        /// <summary>
        /// Keys are matched case-sensitively using the camel-case spellings below. The change array
        /// uses "Changes", "Key", "OriginalValue" and "CurrentValue". Any exception, such as
        /// GetString on a non-string value or an unparsable date, is caught and yields a blank
        /// ZooBase with LastError set.
        /// </summary>
        public virtual ZooBase FromJson(string json)
        {

            if (!CanImportJson)
            {
                LastError = "User doesn't have permission to import a ZooBase via Json.";
                return new ZooBase();
            }

            LastError = string.Empty;

            try
            {
                ZooBase zooBase = new ZooBase();
                ObservableCollection<Change> changes = new ObservableCollection<Change>();

                // Disposed when the method exits. Every value needed is copied out before then.
                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                // TryGetGuid skips a string that isn't a GUID, but an id that isn't a JSON string
                // throws into the catch.
                if (root.TryGetProperty("id", out JsonElement id)) { Guid idTemp; if (id.TryGetGuid(out idTemp)) zooBase.Id = idTemp; }
                if (root.TryGetProperty("name", out JsonElement name)) zooBase.Name = HttpUtility.HtmlDecode(name.GetString());
                // Uses the same UTC-to-local conversion as the XML reader, so both formats give
                // the same local time for the same input.
                if (root.TryGetProperty("createdDate", out JsonElement createdDate)) zooBase.CreatedDate = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(createdDate.GetString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal),TimeZoneInfo.Local); 
                if (root.TryGetProperty("createdBy", out JsonElement createdBy)) zooBase.CreatedBy = HttpUtility.HtmlDecode(createdBy.GetString());
                if (root.TryGetProperty("updatedDate", out JsonElement updatedDate)) zooBase.UpdatedDate = TimeZoneInfo.ConvertTimeFromUtc(DateTime.Parse(updatedDate.GetString(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal),TimeZoneInfo.Local); 
                if (root.TryGetProperty("updatedBy", out JsonElement updatedBy)) zooBase.UpdatedBy = HttpUtility.HtmlDecode(updatedBy.GetString());
                if (root.TryGetProperty("Changes", out JsonElement changesArray))
                {
                    // With tracking off, the array is ignored and Changes stays empty.
                    if(!Change.TrackingOff) 
                    {
                        // Each array item becomes one Change. Properties missing from an item
                        // leave that Change's defaults in place.
                        for (var i = 0; i < changesArray.GetArrayLength(); i++)
                        {
                            Change cachedChange = new Change();
                            if(changesArray[i].TryGetProperty("Key", out JsonElement key)) cachedChange.Key = key.GetString();
                            if(changesArray[i].TryGetProperty("OriginalValue", out JsonElement originalValue)) cachedChange.OriginalValue = HttpUtility.HtmlDecode(originalValue.GetString());
                            if(changesArray[i].TryGetProperty("CurrentValue", out JsonElement currentValue)) cachedChange.CurrentValue = HttpUtility.HtmlDecode(currentValue.GetString());

                            changes.Add(cachedChange);
                        }
                    }
                }
                zooBase.Changes = changes;

                return zooBase;
            }
            catch (Exception ex)
            {
                LastError = $"Error importing json for ZooBase - {ex}";
                return new ZooBase();

            }
        }

        /// <summary>
        /// Each element is re-serialized and given to a fresh ZooBaseImporter, whose own flags
        /// start at their defaults, so only this instance's CanImportJson gates the batch. The
        /// first element with an error aborts with an empty list. A missing rootName property gives
        /// an empty list and no error.
        /// </summary>
        public virtual IEnumerable<ZooBase> FromCollectionJson(string json, string rootName = "ZooBases")
        {
            LastError = string.Empty;

            if (!CanImportJson)
            {
                LastError = "User doesn't have permission to import a ZooBase via Json.";
                return new List<ZooBase>();
            }

            try
            {
                List<ZooBase> zooBases = new List<ZooBase>();

                using var doc = JsonDocument.Parse(json);
                var root = doc.RootElement;

                if (root.TryGetProperty(rootName, out JsonElement returnArray))
                {
                            List<ZooBase> objectList = new List<ZooBase>();
                            // GetArrayLength throws when the root property isn't an array, which
                            // sends the call to the catch below.
                            for (var i = 0; i < returnArray.GetArrayLength(); i++)
                            {
                                var importer = new ZooBaseImporter();
                                objectList.Add(importer.FromJson(returnArray[i].GetRawText()));
                                if(!string.IsNullOrWhiteSpace(importer.LastError))
                                {
                                    LastError = importer.LastError;
                                    return new List<ZooBase>();
                                }
                            }
                            zooBases = objectList;
                }
                return zooBases;
            }
            catch (Exception ex)
            {
                LastError = $"Error importing json collection for ZooBases - {ex}";
                return new List<ZooBase>();
            }
        }

    }
}
