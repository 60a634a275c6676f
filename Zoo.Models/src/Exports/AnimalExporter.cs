using System;
using System.Web;
using System.Text;
using Zoo.Models.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zoo.Models.Exports
{
    /// <summary>
    /// Classed for exporting a Animal XML or JSON
    /// </summary>
    public class AnimalExporter : ZooBaseExporter, IExporter, IDerivedExporter
    {
        #region Constructors

        public AnimalExporter() : base()
        {
            // Set the base class export values
            this.CanExportXML = true;
            this.LastError = "";
        }
        #endregion Constructors

        #region Exports

        /// <summary>
        /// To the XML.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public override string ToXml(ZooBase model, string rootNode = "", int indents = 0)
        {
            // Ensure that the user has rights to export data
            if (CanExportXML == false)
            {
                LastError = "User doesn't have permission to export a Animal via XML.";
                return string.Empty;
            }
            // Use the base class root node if none is provided
            if (string.IsNullOrWhiteSpace(rootNode)) { rootNode = "Animal"; }
            StringBuilder xmlBuilder = new StringBuilder();
            char indentChar = '\t';

            // Append the class specific data for the derived class to the XML
            try
            {
                // Open the root node
                xmlBuilder.AppendLine(string.Format(new string(indentChar, indents) + "<{0}>", rootNode));
                
                // Parse the model to an XML element(s) and append it to the root node
                xmlBuilder.Append(this.ToXml(model, indents));
                
                // Close the root node
                xmlBuilder.AppendLine(new string(indentChar, indents) + string.Format("</{0}>", rootNode));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for Animal - {0}", ex.ToString());
            }

            return xmlBuilder.ToString();
        }
        /// <summary>
        /// To the XML.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public override string ToXml(ZooBase model, int indents)
        {
            // Ensure that the user has rights to export data
            if (CanExportXML == false)
            {
                LastError = "User doesn't have permission to export a Animal via XML.";
                return string.Empty;
            }

            StringBuilder xmlBuilder = new StringBuilder();
            char indentChar = '\t';
            var modelObj = model as Animal;

            // Append the base zooBase values for the derived class to the XML
            try
            {
                
                xmlBuilder.Append(base.ToXml(model, indents));
                
                // Legs
                if (modelObj.Legs != 0) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<Legs>" + modelObj.Legs.ToString() + "</Legs>");
                // ModelType
                if (!string.IsNullOrEmpty(modelObj.ModelType)) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<ModelType>" + HttpUtility.HtmlEncode(modelObj.ModelType) + "</ModelType>");
                // Version
                if (modelObj.Version != 0) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<Version>" + modelObj.Version.ToString() + "</Version>");
                // VersionId
                if (modelObj.VersionId != Guid.Empty) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<VersionId>" + modelObj.VersionId.ToString() + "</VersionId>");
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for Animal - {0}", ex.ToString());
            }

            return xmlBuilder.ToString();
        }
        /// <summary>
        /// To the XML.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public override string ToCollectionXml(IEnumerable<ZooBase> models, string rootNode = "", int indents = 0)
        {
            // Ensure that the user has rights to export data
            if (CanExportXML == false)
            {
                LastError = "User doesn't have permission to export a Animal via XML.";
                return string.Empty;
            }
            // Use the base class root node if none is provided
            if (string.IsNullOrWhiteSpace(rootNode)) { rootNode = "Animals"; }
            StringBuilder xmlBuilder = new StringBuilder();
            char indentChar = '\t';

            // Parse each of the models in the collection to an XML element(s) and append it to the root node
            try
            {
                // Open the root node
                xmlBuilder.AppendLine(string.Format(new string(indentChar, indents) + "<{0}>", rootNode));

                foreach (Animal model in models)
                {
                    try
                    {
                        // Parse the model to an XML element(s) and append it to the element
                        xmlBuilder.Append(this.ToXml(model, "Animal", indents + 1));
                    }
                    catch (Exception ex)
                    {
                        LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), "Animal");
                    }
                }

                // Close the root node
                xmlBuilder.AppendLine(new string(indentChar, indents) + string.Format("</{0}>", rootNode));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for Animal - {0}", ex.ToString());
            }

            return xmlBuilder.ToString();
        }

        /// <summary>
        /// To the json.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public override string ToJson(ZooBase model, int indents = 0)
        {
            LastError = string.Empty;

            // Ensure that the user has rights to export data
            if (CanExportJson == false)
            {
                LastError = "User doesn't have permission to export a Animal via Json.";
                return string.Empty;
            }

            // Append the class specific data for the derived class to the JSON
            try
            {
                StringBuilder json = new StringBuilder();
                json.AppendLine(new string('\t', indents) + "{");

                // Append the properties in the correct order (Parent Order, Then Order Of The Derived Class Properties)
                List<string> properties = ToJsonProperties(model, indents);
                for (int i = 0; i < properties.Count; i++)
                {
                    json.AppendLine(properties[i] + (i < properties.Count - 1 ? "," : ""));
                }

                // Close the node
                json.Append(new string('\t', indents) + "}");

                return json.ToString();
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting json for Animal - {0}", ex.ToString());
            }

            return string.Empty;
        }
        /// <summary>
        /// Collection to json.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public override string ToCollectionJson(IEnumerable<ZooBase> models, string rootName = "Animals", int indents = 0, bool isChildCollection = false)
        {
            LastError = string.Empty;

            // Ensure that the user has rights to export data
            if (CanExportJson == false)
            {
                LastError = "User doesn't have permission to export a Animal via Json.";
                return string.Empty;
            }

            // Parse each of the models in the collection to an JSON element(s) and append it to the String Builder
            try
            {
                StringBuilder json = new StringBuilder();
                if (!isChildCollection) json.Append("{");
                json.Append('\t', indents + 1);
                json.AppendLine("\"" + rootName + "\":");
                json.Append('\t', indents + 1);
                json.AppendLine("[");

                List<string> modelJson = new List<string>();
                foreach(ZooBase model in models)
                {
                    // Parse the model
                    modelJson.Add(ToJson(model, indents + 1));
                    if (!string.IsNullOrEmpty(LastError)) return string.Empty;
                }

                // Append each model to the json text
                for (int i = 0; i < modelJson.Count; i++)
                {
                    json.AppendLine(modelJson[i] + (i < modelJson.Count - 1 ? "," : ""));
                }

                // Close the collection node
                json.Append('\t', indents + 1);
                json.Append("]");
                if (!isChildCollection) json.Append("}");

                return json.ToString();
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting collection of json for Animals - {0}", ex.ToString());
            }

            return string.Empty;
        }
        /// <summary>
        /// Sets the Json properties.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public override List<string> ToJsonProperties(ZooBase model, int indents)
        {
            LastError = string.Empty;

            // Ensure that the user has rights to export data
            if (CanExportJson == false)
            {
                LastError = "User doesn't have permission to export a Animal via Json.";
                return new List<string>();
            }

            var modelObj = model as Animal;
            var properties = new List<string>();

            // Append the class specific data for the derived class to the JSON
            try
            {

                // Append the base zooBase values for the derived class to the JSON
                properties.AddRange(base.ToJsonProperties(model, indents));

                // Legs
                if (modelObj.Legs != 0) properties.Add(new string('\t', indents + 1) + "\"legs\":" + modelObj.Legs.ToString());
                // ModelType
                if (!string.IsNullOrEmpty(modelObj.ModelType)) properties.Add(new string('\t', indents + 1) + "\"modelType\":\"" + JsonEscape(modelObj.ModelType) + "\"");
                // Version
                if (modelObj.Version != 0) properties.Add(new string('\t', indents + 1) + "\"version\":" + modelObj.Version.ToString());
                // VersionId
                if (modelObj.VersionId != Guid.Empty) properties.Add(new string('\t', indents + 1) + "\"versionId\":\"" + modelObj.VersionId.ToString() + "\"");

            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for Animal - {0}", ex.ToString());
            }

            return properties;
        }

        /// <summary>
        /// changes to json.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        string ToJsonChanges(ZooBase model, int indents = 0)
        {
            LastError = string.Empty;

            // Ensure that the user has rights to export data
            if (CanExportJson == false)
            {
                LastError = "User doesn't have permission to export a ZooBase via Json.";
                return string.Empty;
            }

            // Parse each of the models in the collection to an JSON element(s) and append it to the String Builder
            try
            {
                StringBuilder json = new StringBuilder();
                json.Append('\t', indents + 1);
                json.AppendLine("\"Changes\":");
                json.Append('\t', indents + 1);
                json.AppendLine("[");

                // Append each model to the json text
                for (int i = 0; i < model.Changes.Count; i++)
                {
                    json.AppendLine(new string('\t', indents + 2) + "{");
                    json.AppendLine(new string('\t', indents + 3) + "\"Key\":\"" + model.Changes[i].Key + "\",");
                    json.AppendLine(new string('\t', indents + 3) + "\"OriginalValue\":\"" + JsonEscape(model.Changes[i].OriginalValue) + "\",");
                    json.AppendLine(new string('\t', indents + 3) + "\"CurrentValue\":\"" + JsonEscape(model.Changes[i].CurrentValue) + "\"");
                    json.AppendLine(new string('\t', indents + 2) + "}" + (i < model.Changes.Count - 1 ? "," : ""));
                }

                // Close the collection node
                json.Append('\t', indents + 1);
                json.Append("]");

                return json.ToString();
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting collection of json for ZooBases - {0}", ex.ToString());
            }

            return string.Empty;
        }

        /// <summary>
        /// To the XML.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public virtual string ToDerivedXml(ZooBase model, string rootNode = "", int indents = 0)
        {
            // Ensure that the user has rights to export data
            if (CanExportXML == false)
            {
                LastError = "User doesn't have permission to export a Animal via XML.";
                return string.Empty;
            }

            StringBuilder xmlBuilder = new StringBuilder();
            try
            {
                var exporter = ZooModelsFactory.GetExporter((model as Animal).ModelType);
                xmlBuilder.Append(exporter.ToXml(model, rootNode, indents + 1));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), "Animal");
            }

            return xmlBuilder.ToString();
        }
        /// <summary>
        /// To the XML.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public virtual string ToDerivedCollectionXml(ObservableCollection<ZooBase> models, string rootNode = "", int indents = 0)
        {
            // Ensure that the user has rights to export data
            if (CanExportXML == false)
            {
                LastError = "User doesn't have permission to export a Animal via XML.";
                return string.Empty;
            }
            // Use the base class root node if none is provided
            if (string.IsNullOrWhiteSpace(rootNode)) { rootNode = "Animals"; }
            StringBuilder xmlBuilder = new StringBuilder();
            char indentChar = '\t';

            // Parse each of the models in the collection to an XML element(s) and append it to the root node
            try
            {
                // Open the root node
                xmlBuilder.AppendLine(string.Format(new string(indentChar, indents) + "<{0}>", rootNode));

                foreach (Animal model in models)
                {
                    try
                    {
                        // Parse the model to an XML element(s) and append it to the element
                        xmlBuilder.Append(this.ToDerivedXml(model, model.ModelType, indents + 1));
                    }
                    catch (Exception ex)
                    {
                        LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), "Animal");
                    }
                }

                // Close the root node
                xmlBuilder.AppendLine(new string(indentChar, indents) + string.Format("</{0}>", rootNode));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for Animal - {0}", ex.ToString());
            }

            return xmlBuilder.ToString();
        }

        /// <summary>
        /// To the derived json.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public virtual string ToDerivedJson(ZooBase model, int indents = 0)
        {
            LastError = string.Empty;

            // Ensure that the user has rights to export data
            if (CanExportJson == false)
            {
                LastError = "User doesn't have permission to export a Animal via Json.";
                return string.Empty;
            }

            StringBuilder json = new StringBuilder();
            try
            {
                var exporter = ZooModelsFactory.GetExporter((model as Animal).ModelType);
                json.Append(exporter.ToJson(model, indents + 1));
                LastError = exporter.LastError;
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), "Animal");
            }

            return json.ToString();
        }
        /// <summary>
        /// Derived collection to json.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public virtual string ToDerivedCollectionJson(IEnumerable<ZooBase> models, string rootName = "Animals", int indents = 0, bool isChildCollection = false)
        {
            LastError = string.Empty;

            // Ensure that the user has rights to export data
            if (CanExportJson == false)
            {
                LastError = "User doesn't have permission to export a Animal via Json.";
                return string.Empty;
            }

            // Parse each of the models in the collection to an JSON element(s) and append it to the String Builder
            try
            {
                StringBuilder json = new StringBuilder();
                if (!isChildCollection) json.Append("{");
                json.Append('\t', indents + 1);
                json.AppendLine("\"" + rootName + "\":");
                json.Append('\t', indents + 1);
                json.AppendLine("[");

                List<string> modelJson = new List<string>();
                foreach(ZooBase model in models)
                {
                    // Parse the model
                    modelJson.Add(this.ToDerivedJson(model, indents + 1));
                    if (!string.IsNullOrEmpty(LastError)) return string.Empty;
                }

                // Append each model to the json text
                for (int i = 0; i < modelJson.Count; i++)
                {
                    json.AppendLine(modelJson[i] + (i < modelJson.Count - 1 ? "," : ""));
                }

                // Close the collection node
                json.Append('\t', indents + 1);
                json.Append("]");
                if (!isChildCollection) json.Append("}");

                return json.ToString();
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting collection of json for Animals - {0}", ex.ToString());
            }

            return string.Empty;
        }
        #endregion Exports
    }
}
