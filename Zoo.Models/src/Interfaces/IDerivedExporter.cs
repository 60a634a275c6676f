using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// Writes models of a base type so that each keeps its derived type.
    /// </summary>
    public interface IDerivedExporter
    {
        string ToDerivedXml(ZooBase model, string rootNode = "", int indents = 0);
        string ToDerivedCollectionXml(ObservableCollection<ZooBase> models, string rootNode = "", int indents = 0);
        string ToDerivedJson(ZooBase model, int indents = 0);
        string ToDerivedCollectionJson(IEnumerable<ZooBase> models, string rootName = "Animals", int indents = 0, bool isChildCollection = false);
    }
}
