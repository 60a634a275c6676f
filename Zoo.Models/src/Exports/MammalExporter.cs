/*
 * Builds indented XML and JSON text for Mammal models by string concatenation, adding an Arms
 * element or property after the output of the AnimalExporter base. The XML wrapper calls the
 * element-only body, and the collection methods loop over the single-model calls one tab deeper.
 * The Derived methods ask ZooModelsFactory for the exporter matching each model's ModelType and
 * delegate to it. Success and failure are communicated through the shared LastError property
 * rather than exceptions. The JSON collection loops depend on ToJson and ToDerivedJson clearing
 * and then setting it for every item.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Text;
using System.Data.SqlClient;

namespace Zoo.Models.Exports
{
    /// <summary>
    /// Mammal exporter overriding each inherited XML and JSON entry point. Every method follows the
    /// same pattern: check the permission flag, build text inside a try, record failures in
    /// LastError.
    /// </summary>
    public class MammalExporter : AnimalExporter
    {
        /// <summary>
        /// Switches XML export on and empties LastError. CanExportJson is left at whatever the base
        /// type provides.
        /// </summary>
        public MammalExporter()
        {
            CanExportXML = true;
            LastError = "";
        }

        /// <summary>
        /// Returns the model in xml format, with an option for the root node
        /// </summary>
        public override string ToXml(ZooBase model, string rootNode = "", int indents = 0)
        {
            // Denial returns an empty string and stores the reason. The XML paths here do not
            // clear LastError when they succeed, so an older message can remain after a successful
            // call.
            if (!CanExportXML)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via XML.";
                return string.Empty;
            }

            // A blank or whitespace name becomes Mammal. The ExportType attribute stays Mammal
            // even when the caller chooses another tag.
            if (string.IsNullOrWhiteSpace(rootNode)) rootNode = typeof(Mammal).Name;
            StringBuilder builder = new StringBuilder();
            char indent = '\t';

            // If the try throws partway, the caught error goes to LastError and the text built up
            // to that point is returned, possibly with no closing tag.
            try
            {
                // build the node start
                builder.AppendLine(string.Format(new string(indent, indents) + "<{0} ExportType=\"{1}\">", rootNode, typeof(Mammal).Name));

                // get the model xml
                builder.Append(ToXml(model, indents));

                // add the node end
                builder.AppendLine(new string(indent, indents) + string.Format("</{0}>", rootNode));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {0} - {1}", "Mammal", ex.ToString());
            }
            finally
            {
            }

            return builder.ToString();
        }

        /// <summary>
        /// This returns an xml export of the Mammal
        /// </summary>
        public override string ToXml(ZooBase model, int indents)
        {
            if (!CanExportXML)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via XML.";
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            char indent = '\t';

            // For a model that is not a Mammal, currentModel is null. The base elements are
            // written, reading Arms then throws, and the returned text keeps only the base part
            // with LastError set.
            var currentModel = model as Mammal;

            // Arms is indented one tab past indents, alongside the base children. A value of 0
            // produces no Arms element at all.
            try
            {
                // append the base properties
                builder.Append(base.ToXml(model, indents));

                // add each property
                if (currentModel.Arms != 0) builder.AppendLine(new string(indent, indents + 1) + "<Arms>" + currentModel.Arms.ToString() + "</Arms>");
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {0} - {1}", "Mammal", ex.ToString());
            }
            finally
            {
            }

            return builder.ToString();
        }

        /// <summary>
        /// This returns an xml export of a collection of the Mammal, with the given 
        /// root node name
        /// </summary>
        public override string ToCollectionXml(IEnumerable<ZooBase> models, string rootNode = "", int indents = 0)
        {
            if (!CanExportXML)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via XML.";
                return string.Empty;
            }

            // The default tag for the list is Mammals. Each entry is wrapped as Mammal one level
            // deeper.
            if (string.IsNullOrWhiteSpace(rootNode)) rootNode = typeof(Mammal).Name + "s";
            StringBuilder builder = new StringBuilder();
            char indent = '\t';

            // The cast to Mammal happens in the foreach header, outside the inner try. A
            // non-Mammal element or a null sequence throws into the outer catch, and the closing
            // list tag is not written.
            try
            {
                // build the node start
                builder.AppendLine(string.Format(new string(indent, indents) + "<{0}>", rootNode));

                // add each simple model's xml
                foreach (Mammal model in models)
                {
                    // Lets later models still be exported after one fails. Because ToXml handles
                    // its own exceptions, this catch seldom runs and a failing item usually leaves
                    // partial text plus a LastError message.
                    try
                    {
                        // get the model xml
                        builder.Append(ToXml(model, typeof(Mammal).Name, indents + 1));
                    }
                    catch (Exception ex)
                    {
                        LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), typeof(Mammal).Name);
                    }
                    finally
                    {
                    }
                }

                // add the node end
                builder.AppendLine(new string(indent, indents) + string.Format("</{0}>", rootNode));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {0} - {1}", "Mammal", ex.ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// Wraps the lines from ToJsonProperties in braces at indents tabs. It returns the text
        /// without a final newline so a caller can follow it with a comma.
        /// </summary>
        public override string ToJson(ZooBase model, int indents = 0)
        {
            // Reset at entry so that a collection loop can treat a non-empty LastError afterwards
            // as this model's failure.
            LastError = string.Empty;

            if (!CanExportJson)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via Json.";
                return string.Empty;
            }

            try
            {
                StringBuilder builder = new StringBuilder();

                // add the node start
                builder.AppendLine(new string('\t', indents) + "{");

                // add the properties
                var properties = ToJsonProperties(model, indents);
                // Separators are added here, not in the property strings: with four properties,
                // three end in a comma. A partial list from a failed ToJsonProperties is still
                // written out as an object.
                for (int i = 0; i < properties.Count; i++)
                {
                    builder.AppendLine(properties[i] + (i < properties.Count - 1 ? "," : ""));
                }

                // add the node close
                builder.Append(new string('\t', indents) + "}");

                return builder.ToString();
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting json for {0} - {1}", typeof(Mammal).Name, ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Emits a named JSON array of Mammal objects, named Mammals unless told otherwise.
        /// isChildCollection true drops the outer braces so the result can be embedded as a
        /// property of a larger object; false yields a standalone object.
        /// </summary>
        public override string ToCollectionJson(IEnumerable<ZooBase> models, string rootName = "Mammals", int indents = 0, bool isChildCollection = false)
        {
            LastError = string.Empty;

            if (!CanExportJson)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via Json.";
                return string.Empty;
            }

            try
            {
                StringBuilder builder = new StringBuilder();

                // build root start
                if (!isChildCollection) builder.Append("{");
                // Name and opening bracket are indented one tab past indents. For a top-level call
                // the opening brace is immediately followed by that tab, on the same line.
                builder.Append('\t', indents + 1);
                builder.AppendLine("\"" + rootName + "\":");
                builder.Append('\t', indents + 1);
                builder.AppendLine("[");

                List<string> jsonModels = new List<string>();
                // Models are rendered one level deeper. The loop stops at the first one that
                // leaves LastError non-empty and returns an empty string. Collecting every item
                // first lets the join below omit the comma after the last.
                foreach (ZooBase model in models)
                {
                    jsonModels.Add(ToJson(model, indents + 1));
                    if (!string.IsNullOrEmpty(LastError)) return string.Empty;
                }

                for (int i = 0; i < jsonModels.Count; i++)
                {
                    builder.AppendLine(jsonModels[i] + (i < jsonModels.Count - 1 ? "," : ""));
                }

                // build root end
                builder.Append('\t', indents + 1);
                builder.Append("]");
                if (!isChildCollection) builder.Append("}");

                return builder.ToString();
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting collection of json for {0} - {1}", typeof(Mammal).Name + "s", ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns unjoined, indented property lines for ToJson. Base properties come first, then
        /// arms as a bare number, skipped when it is 0.
        /// </summary>
        public override List<string> ToJsonProperties(ZooBase model, int indents)
        {
            LastError = string.Empty;

            if (!CanExportJson)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via Json.";
                return new List<string>();
            }

            // A non-Mammal model gives null here. The base lines are added, then reading Arms
            // throws, and the list is returned short with LastError set.
            var currentModel = model as Mammal;
            var properties = new List<string>();

            try
            {
                // add common properties 
                properties.AddRange(base.ToJsonProperties(model, indents));

                // add properties 
                if (currentModel.Arms != 0) properties.Add(new string('\t', indents + 1) + "\"arms\":" + currentModel.Arms.ToString());
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {0} - {1}", "Mammal", ex.ToString());
            }
            finally
            {
            }

            return properties;
        }

        /// <summary>
        /// This returns the xml export of the model by using the exporter
        /// of the derived class.
        /// </summary>
        public override string ToDerivedXml(ZooBase model, string rootNode = "", int indents = 0)
        {
            if (!CanExportXML)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via XML.";
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();

            try
            {
                // get the model xml
                Mammal currentModel = model as Mammal;
                // The exporter depends on ModelType, not on this class, so the delegated output
                // follows whatever type that value selects. The caller's rootNode is forwarded and
                // indentation increases by one.
                var exporter = ZooModelsFactory.GetExporter(currentModel.ModelType) as Interfaces.IExporter;
                // The delegated exporter's LastError is not copied back. Only an exception in this
                // block, such as a null model cast or a factory result that is not an IExporter,
                // sets this instance's LastError.
                builder.Append(exporter.ToXml(model, rootNode, indents + 1));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), typeof(Mammal).Name);
            }
            finally
            {
            }

            // return the xml
            return builder.ToString();
        }

        /// <summary>
        /// This returns the xml export of the base collection of models as a collection of xml 
        /// using the dervied exporters
        /// </summary>
        public override string ToDerivedCollectionXml(ObservableCollection<ZooBase> models, string rootNode = "", int indents = 0)
        {
            if (!CanExportXML)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via XML.";
                return string.Empty;
            }

            // Each child element below is named from its model's ModelType, where ToCollectionXml
            // always uses Mammal.
            if (string.IsNullOrWhiteSpace(rootNode)) rootNode = typeof(Mammal).Name + "s";
            StringBuilder builder = new StringBuilder();
            char indent = '\t';

            try
            {
                // build the node start
                builder.AppendLine(string.Format(new string(indent, indents) + "<{0}>", rootNode));

                // add each simple model's xml
                foreach (Mammal model in models)
                {
                    // Passing indents + 1 here plus the extra tab in ToDerivedXml puts the items
                    // two tabs in when the list itself is at indents 0.
                    try
                    {
                        // get the model xml
                        builder.Append(ToDerivedXml(model, model.ModelType, indents + 1));
                    }
                    catch (Exception ex)
                    {
                        LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), typeof(Mammal).Name);
                    }
                    finally
                    {
                    }
                }

                // add the node end
                builder.AppendLine(new string(indent, indents) + string.Format("</{0}>", rootNode));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {0} - {1}", "Mammal", ex.ToString());
            }

            return builder.ToString();
        }

        /// <summary>
        /// This returns a json export of the model using the dervied exporter.
        /// </summary>
        public override string ToDerivedJson(ZooBase model, int indents = 0)
        {
            // Cleared at entry, so after the copy below LastError reflects only the delegated
            // call.
            LastError = string.Empty;

            if (!CanExportJson)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via Json.";
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();

            try
            {
                // get the model json
                var derivedModel = model as Mammal;
                // The delegated object is indented one tab past the indents given to this method.
                var exporter = ZooModelsFactory.GetExporter(derivedModel.ModelType) as Interfaces.IExporter;
                builder.Append(exporter.ToJson(model, indents + 1));
                // Bringing the delegated exporter's error onto this instance lets
                // ToDerivedCollectionJson detect a failed item and stop.
                LastError = exporter.LastError;
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), typeof(Mammal).Name);
            }
            finally
            {
            }

            // return the json
            return builder.ToString();
        }

        /// <summary>
        /// Mirrors ToCollectionJson but sends each item through ToDerivedJson. That places items at
        /// indents + 2 and makes any delegated error empty the whole result.
        /// </summary>
        public override string ToDerivedCollectionJson(IEnumerable<ZooBase> models, string rootName = "Mammals", int indents = 0, bool isChildCollection = false)
        {
            LastError = string.Empty;

            if (!CanExportJson)
            {
                LastError = "User doesn't have permission to export a " + typeof(Mammal).Name + " via Json.";
                return string.Empty;
            }

            try
            {
                StringBuilder builder = new StringBuilder();

                // build root start
                if (!isChildCollection) builder.Append("{");
                builder.Append('\t', indents + 1);
                builder.AppendLine("\"" + rootName + "\":");
                builder.Append('\t', indents + 1);
                builder.AppendLine("[");

                List<string> jsonModels = new List<string>();
                foreach (ZooBase model in models)
                {
                    jsonModels.Add(ToDerivedJson(model, indents + 1));
                    if (!string.IsNullOrEmpty(LastError)) return string.Empty;
                }

                for (int i = 0; i < jsonModels.Count; i++)
                {
                    builder.AppendLine(jsonModels[i] + (i < jsonModels.Count - 1 ? "," : ""));
                }

                // build root end
                builder.Append('\t', indents + 1);
                builder.Append("]");
                if (!isChildCollection) builder.Append("}");

                return builder.ToString();
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting collection of json for {0} - {1}", typeof(Mammal).Name + "s", ex.ToString());
                return string.Empty;
            }
        }
    }
}
