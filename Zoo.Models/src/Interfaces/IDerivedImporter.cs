using System.Collections.Generic;
using System.Xml;

namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// Reads models of a base type back as the derived type each was written as.
    /// </summary>
    public interface IDerivedImporter
    {
        ZooBase DerivedFromXml(XmlNode node);
        ZooBase DerivedFromXml(string xml);
        List<ZooBase> DerivedFromCollectionXml(string xml);
        List<ZooBase> DerivedFromCollectionXml(XmlNode node);
        ZooBase DerivedFromJson(string json);
        IEnumerable<ZooBase> DerivedFromCollectionJson(string json, string rootName = "Animals");
    }
}
