/*
 * Contract for writing one model or a sequence of models as XML or JSON text, with a flag for each
 * format and a settable LastError.
 */
using System.Collections.Generic;

namespace Zoo.Models.Interfaces
{
    /// <summary>
    /// Writes models as XML or JSON.
    /// </summary>
    public interface IExporter
    {
        bool CanExportXML { get; set; }
        bool CanExportJson { get; set; }
        string LastError { get; set; }
        string ToXml(ZooBase model, string rootNode = "", int indents = 0);
        /// <summary>
        /// A call such as ToXml(model, 2) binds to this overload, because the int 2 cannot fill the
        /// string rootNode of the overload above.
        /// </summary>
        string ToXml(ZooBase model, int indents);
        string ToCollectionXml(IEnumerable<ZooBase> models, string rootNode = "", int indents = 0);
        string ToJson(ZooBase model, int indents = 0);
        string ToCollectionJson(IEnumerable<ZooBase> models, string rootName = "ZooBases", int indents = 0, bool isChildCollection = false);
        List<string> ToJsonProperties(ZooBase model, int indents);
    }
}
