/*
 * Contract for reading one model or a list of models back from XML, given as text or as an
 * XmlNode, or from JSON, with a flag for each format and a settable LastError.
 */
using System.Collections.Generic;
using System.Xml;

namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// Reads models back from XML or JSON.
    /// </summary>
    public interface IImporter
    {
        bool CanImportXML { get; set; }
        bool CanImportJson { get; set; }
        string LastError { get; set; }
        ZooBase FromXml(string xml);
        ZooBase FromXml(XmlNode node);
        List<ZooBase> FromCollectionXml(string xml);
        List<ZooBase> FromCollectionXml(XmlNode rootNode);
        ZooBase FromJson(string json);
        IEnumerable<ZooBase> FromCollectionJson(string json, string rootName = "ZooBases");
    }
}
