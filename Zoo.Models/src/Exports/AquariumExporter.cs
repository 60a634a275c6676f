using System;
using System.Web;
using System.Text;
using Zoo.Models.Interfaces;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zoo.Models.Exports
{
    /// <summary>
    /// Classed for exporting a Aquarium XML or JSON
    /// </summary>
    public class AquariumExporter : ZooBaseExporter
    {
        #region Constructors

        public AquariumExporter() : base()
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
                LastError = "User doesn't have permission to export a Aquarium via XML.";
                return string.Empty;
            }
            // Use the base class root node if none is provided
            if (string.IsNullOrWhiteSpace(rootNode)) { rootNode = "Aquarium"; }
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
                LastError = string.Format("Error exporting xml for Aquarium - {0}", ex.ToString());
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
                LastError = "User doesn't have permission to export a Aquarium via XML.";
                return string.Empty;
            }

            StringBuilder xmlBuilder = new StringBuilder();
            char indentChar = '\t';
            var modelObj = model as Aquarium;

            // Append the base zooBase values for the derived class to the XML
            try
            {
                
                xmlBuilder.Append(base.ToXml(model, indents));
                
                // Fish
                if (modelObj.Fish.Count > 0) xmlBuilder.Append(new FishExporter().ToDerivedCollectionXml(new ObservableCollection<ZooBase>(modelObj.Fish), "Fish", indents + 1));
                // AddressLine1
                if (!string.IsNullOrEmpty(modelObj.AddressLine1)) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<AddressLine1>" + HttpUtility.HtmlEncode(modelObj.AddressLine1) + "</AddressLine1>");
                // AddressLine2
                if (!string.IsNullOrEmpty(modelObj.AddressLine2)) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<AddressLine2>" + HttpUtility.HtmlEncode(modelObj.AddressLine2) + "</AddressLine2>");
                // City
                if (!string.IsNullOrEmpty(modelObj.City)) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<City>" + HttpUtility.HtmlEncode(modelObj.City) + "</City>");
                // State
                if (!string.IsNullOrEmpty(modelObj.State)) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<State>" + HttpUtility.HtmlEncode(modelObj.State) + "</State>");
                // Zip
                if (!string.IsNullOrEmpty(modelObj.Zip)) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<Zip>" + HttpUtility.HtmlEncode(modelObj.Zip) + "</Zip>");
                // PhoneNumber
                if (!string.IsNullOrEmpty(modelObj.PhoneNumber)) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<PhoneNumber>" + HttpUtility.HtmlEncode(modelObj.PhoneNumber) + "</PhoneNumber>");
                // Version
                if (modelObj.Version != 0) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<Version>" + modelObj.Version.ToString() + "</Version>");
                // VersionId
                if (modelObj.VersionId != Guid.Empty) xmlBuilder.AppendLine(new string(indentChar, indents + 1) + "<VersionId>" + modelObj.VersionId.ToString() + "</VersionId>");
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for Aquarium - {0}", ex.ToString());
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
                LastError = "User doesn't have permission to export a Aquarium via XML.";
                return string.Empty;
            }
            // Use the base class root node if none is provided
            if (string.IsNullOrWhiteSpace(rootNode)) { rootNode = "Aquariums"; }
            StringBuilder xmlBuilder = new StringBuilder();
            char indentChar = '\t';

            // Parse each of the models in the collection to an XML element(s) and append it to the root node
            try
            {
                // Open the root node
                xmlBuilder.AppendLine(string.Format(new string(indentChar, indents) + "<{0}>", rootNode));

                foreach (Aquarium model in models)
                {
                    try
                    {
                        // Parse the model to an XML element(s) and append it to the element
                        xmlBuilder.Append(this.ToXml(model, "Aquarium", indents + 1));
                    }
                    catch (Exception ex)
                    {
                        LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), "Aquarium");
                    }
                }

                // Close the root node
                xmlBuilder.AppendLine(new string(indentChar, indents) + string.Format("</{0}>", rootNode));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for Aquarium - {0}", ex.ToString());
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
                LastError = "User doesn't have permission to export a Aquarium via Json.";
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
                LastError = string.Format("Error exporting json for Aquarium - {0}", ex.ToString());
            }

            return string.Empty;
        }
        /// <summary>
        /// Collection to json.
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        public override string ToCollectionJson(IEnumerable<ZooBase> models, string rootName = "Aquariums", int indents = 0, bool isChildCollection = false)
        {
            LastError = string.Empty;

            // Ensure that the user has rights to export data
            if (CanExportJson == false)
            {
                LastError = "User doesn't have permission to export a Aquarium via Json.";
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
                LastError = string.Format("Error exporting collection of json for Aquariums - {0}", ex.ToString());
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
                LastError = "User doesn't have permission to export a Aquarium via Json.";
                return new List<string>();
            }

            var modelObj = model as Aquarium;
            var properties = new List<string>();

            // Append the class specific data for the derived class to the JSON
            try
            {

                // Append the base zooBase values for the derived class to the JSON
                properties.AddRange(base.ToJsonProperties(model, indents));

                // Fish
                if (modelObj.Fish.Count > 0) properties.Add(new FishExporter().ToDerivedCollectionJson(new ObservableCollection<ZooBase>(modelObj.Fish), "fish", indents, true));
                // AddressLine1
                if (!string.IsNullOrEmpty(modelObj.AddressLine1)) properties.Add(new string('\t', indents + 1) + "\"addressLine1\":\"" + JsonEscape(modelObj.AddressLine1) + "\"");
                // AddressLine2
                if (!string.IsNullOrEmpty(modelObj.AddressLine2)) properties.Add(new string('\t', indents + 1) + "\"addressLine2\":\"" + JsonEscape(modelObj.AddressLine2) + "\"");
                // City
                if (!string.IsNullOrEmpty(modelObj.City)) properties.Add(new string('\t', indents + 1) + "\"city\":\"" + JsonEscape(modelObj.City) + "\"");
                // State
                if (!string.IsNullOrEmpty(modelObj.State)) properties.Add(new string('\t', indents + 1) + "\"state\":\"" + JsonEscape(modelObj.State) + "\"");
                // Zip
                if (!string.IsNullOrEmpty(modelObj.Zip)) properties.Add(new string('\t', indents + 1) + "\"zip\":\"" + JsonEscape(modelObj.Zip) + "\"");
                // PhoneNumber
                if (!string.IsNullOrEmpty(modelObj.PhoneNumber)) properties.Add(new string('\t', indents + 1) + "\"phoneNumber\":\"" + JsonEscape(modelObj.PhoneNumber) + "\"");
                // Version
                if (modelObj.Version != 0) properties.Add(new string('\t', indents + 1) + "\"version\":" + modelObj.Version.ToString());
                // VersionId
                if (modelObj.VersionId != Guid.Empty) properties.Add(new string('\t', indents + 1) + "\"versionId\":\"" + modelObj.VersionId.ToString() + "\"");

            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for Aquarium - {0}", ex.ToString());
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
        #endregion Exports
    }
}
