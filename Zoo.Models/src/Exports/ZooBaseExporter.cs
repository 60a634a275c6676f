/*
 * Writes the common fields of any ZooBase (Id, Name, created and updated stamps, tracked changes)
 * as indented XML or JSON text. It is the overridable base that subclass exporters extend. For
 * each format a wrapper adds the enclosing element or braces around a virtual body method, and the
 * collection methods loop over the wrappers, so overriding a body changes every caller's output.
 * Methods do not throw: each checks its permission flag, catches exceptions and leaves a message
 * in LastError. The JSON methods clear LastError first so callers can test it after each call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Data.SqlClient;

namespace Zoo.Models.Exports
{
    /// <summary>
    /// Implements IExporter. Everything except the flags, LastError, JsonEscape and ToJsonChanges
    /// is virtual, so subclasses replace the body methods and reuse the rest.
    /// </summary>
    public class ZooBaseExporter : Interfaces.IExporter
    {
        #region properties

        /// <summary>
        /// Checked at the start of each XML method here; when false those methods return an empty
        /// string and set LastError instead of exporting.
        /// </summary>
        private bool _canExportXML = true;
        /// <summary>
        /// A flag that indicates if a zooLib user is able to
        /// export xml for ZooBases.
        /// </summary>
        public bool CanExportXML
        {
            get { return _canExportXML; }

            set
            {
                if (_canExportXML != value)
                {
                    _canExportXML = value;
                }
            }
        }

        /// <summary>
        /// Gates every JSON method, including the private changes writer. It starts true and the
        /// constructor does not reset it.
        /// </summary>
        private bool _canExportJson = true;
        /// <summary>
        /// A flag that indicates if a zooLib user is able to
        /// export json for ZooBases.
        /// </summary>
        public bool CanExportJson
        {
            get { return _canExportJson; }

            set
            {
                if (_canExportJson != value)
                {
                    _canExportJson = value;
                }
            }
        }

        /// <summary>
        /// One slot shared by all methods on the instance, so nested calls overwrite each other.
        /// ToJsonProperties clears it, ToJsonChanges clears it again, and collection loops read it
        /// right after each item to decide whether to stop.
        /// </summary>
        private string _lastError = string.Empty;
        /// <summary>
        /// The value of the last error that occurred when using 
        /// an instance of this class.
        /// </summary>
        public string LastError
        {
            get { return _lastError; }

            set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                }
            }
        }

        #endregion

        #region constructors...

        /// <summary>
        /// Repeats the field defaults for CanExportXML and LastError.
        /// </summary>
        public ZooBaseExporter()
        {
            CanExportXML = true;
            LastError = "";
        }

        #endregion

        #region xml methods...

        /// <summary>
        /// Returns the model in xml format, with an option for the root node
        /// </summary>
        public virtual string ToXml(ZooBase model, string rootNode = "", int indents = 0)
        {
            if (!CanExportXML)
            {
                LastError = "User doesn't have permission to export a " + typeof(ZooBase).Name + " via XML.";
                return string.Empty;
            }

            // A blank or whitespace rootNode becomes ZooBase. Unlike the Fish and Mammal wrappers,
            // no ExportType attribute is written.
            if (string.IsNullOrWhiteSpace(rootNode)) rootNode = typeof(ZooBase).Name;
            StringBuilder builder = new StringBuilder();
            char indent = '\t';

            // ToXml(model, indents) is virtual, so on a subclass instance this wrapper emits the
            // subclass body. If that call throws, the closing tag is skipped.
            try
            {
                // build the node start
                builder.AppendLine(string.Format(new string(indent, indents) + "<{0}>", rootNode));

                // get the model xml
                builder.Append(ToXml(model, indents));

                // add the node end
                builder.AppendLine(new string(indent, indents) + string.Format("</{0}>", rootNode));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {0} - {1}", "ZooBase", ex.ToString());
            }
            finally
            {
            }

            return builder.ToString();
        }

        /// <summary>
        /// This returns an xml export of the ZooBase
        /// </summary>
        public virtual string ToXml(ZooBase model, int indents)
        {
            if (!CanExportXML)
            {
                LastError = "User doesn't have permission to export a " + typeof(ZooBase).Name + " via XML.";
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder();
            char indent = '\t';

            // Each element sits at indents + 1. Id is skipped when it is Guid.Empty and each
            // string field when null or empty, but both dates are always written. Text goes
            // through HtmlEncode so characters such as < and & do not break the markup. A null
            // model throws on the first read and yields an empty string with LastError set.
            try
            {
                // add each property
                if (model.Id != Guid.Empty) builder.AppendLine(new string(indent, indents + 1) + "<Id>" + model.Id.ToString() + "</Id>");
                if (!string.IsNullOrEmpty(model.Name)) builder.AppendLine(new string(indent, indents + 1) + "<Name>" + System.Web.HttpUtility.HtmlEncode(model.Name) + "</Name>");
                // The date is treated as local time, converted to UTC and formatted with the
                // invariant culture: month/day/year without leading zeros, then a 12-hour clock
                // with milliseconds and AM or PM, such as 1:05:09.007 PM. A value whose Kind is
                // Utc makes ConvertTimeToUtc throw with the Local source zone, so the catch runs
                // with the earlier elements already written.
                builder.AppendLine(new string(indent, indents + 1) + "<CreatedDate>" + TimeZoneInfo.ConvertTimeToUtc(model.CreatedDate, TimeZoneInfo.Local).ToString("M/d/yyyy h:mm:ss.fff tt", System.Globalization.CultureInfo.InvariantCulture) + "</CreatedDate>");
                if (!string.IsNullOrEmpty(model.CreatedBy)) builder.AppendLine(new string(indent, indents + 1) + "<CreatedBy>" + System.Web.HttpUtility.HtmlEncode(model.CreatedBy) + "</CreatedBy>");
                builder.AppendLine(new string(indent, indents + 1) + "<UpdatedDate>" + TimeZoneInfo.ConvertTimeToUtc(model.UpdatedDate, TimeZoneInfo.Local).ToString("M/d/yyyy h:mm:ss.fff tt", System.Globalization.CultureInfo.InvariantCulture) + "</UpdatedDate>");
                if (!string.IsNullOrEmpty(model.UpdatedBy)) builder.AppendLine(new string(indent, indents + 1) + "<UpdatedBy>" + System.Web.HttpUtility.HtmlEncode(model.UpdatedBy) + "</UpdatedBy>");
                // Written only when there is at least one change and tracking is on. Key is
                // written as is while both values are HTML encoded; each Change sits two tabs
                // below the model's depth and its fields three.
                if (model.Changes.Count > 0 && !Change.TrackingOff)
                {
                    builder.AppendLine(new string(indent, indents + 1) + "<Changes>");
                    foreach (Change change in model.Changes)
                    {
                        builder.AppendLine(new string(indent, indents + 2) + "<Change>");
                        builder.AppendLine(new string(indent, indents + 3) + "<Key>" + change.Key + "</Key>");
                        builder.AppendLine(new string(indent, indents + 3) + "<OriginalValue>" + System.Web.HttpUtility.HtmlEncode(change.OriginalValue) + "</OriginalValue>");
                        builder.AppendLine(new string(indent, indents + 3) + "<CurrentValue>" + System.Web.HttpUtility.HtmlEncode(change.CurrentValue) + "</CurrentValue>");
                        builder.AppendLine(new string(indent, indents + 2) + "</Change>");
                    }
                    builder.AppendLine(new string(indent, indents + 1) + "</Changes>");
                }
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting xml for {0} - {1}", "ZooBase", ex.ToString());
            }
            finally
            {
            }

            return builder.ToString();
        }

        /// <summary>
        /// This returns an xml export of a collection of the ZooBase, with the given 
        /// root node name
        /// </summary>
        public virtual string ToCollectionXml(IEnumerable<ZooBase> models, string rootNode = "", int indents = 0)
        {
            if (!CanExportXML)
            {
                LastError = "User doesn't have permission to export a " + typeof(ZooBase).Name + " via XML.";
                return string.Empty;
            }

            // The default list name is ZooBases. Every item is wrapped in a fixed ZooBase element
            // through the virtual wrapper, one tab deeper.
            if (string.IsNullOrWhiteSpace(rootNode)) rootNode = typeof(ZooBase).Name + "s";
            StringBuilder builder = new StringBuilder();
            char indent = '\t';

            // A null models sequence throws at the foreach and is caught below, leaving only the
            // opening tag in the result.
            try
            {
                // build the node start
                builder.AppendLine(string.Format(new string(indent, indents) + "<{0}>", rootNode));

                // add each simple model's xml
                foreach (ZooBase model in models)
                {
                    // A failing item records its error and the loop moves on, so one bad model
                    // does not stop the rest.
                    try
                    {
                        // get the model xml
                        builder.Append(ToXml(model, typeof(ZooBase).Name, indents + 1));
                    }
                    catch (Exception ex)
                    {
                        LastError = string.Format("Error exporting xml for {1} - {0}", ex.ToString(), typeof(ZooBase).Name);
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
                LastError = string.Format("Error exporting xml for {0} - {1}", "ZooBase", ex.ToString());
            }

            return builder.ToString();
        }

        #endregion

        #region json methods...

        /// <summary>
        /// The permission check runs before LastError is cleared, so a denied call leaves the
        /// denial message while an allowed call starts with LastError empty.
        /// </summary>
        public virtual string ToJson(ZooBase model, int indents = 0)
        {
            if (!CanExportJson)
            {
                LastError = "User doesn't have permission to export a " + typeof(ZooBase).Name + " via Json.";
                return string.Empty;
            }

            LastError = string.Empty;

            try
            {
                StringBuilder builder = new StringBuilder();

                // add the node start
                builder.AppendLine(new string('\t', indents) + "{");

                // add the properties
                var properties = ToJsonProperties(model, indents);
                // With n properties, the first n - 1 end in a comma. The closing brace has no
                // newline so a collection can append a comma directly after it.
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
                LastError = string.Format("Error exporting json for {0} - {1}", typeof(ZooBase).Name, ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// With isChildCollection false the result is a full object holding one named array; with
        /// true it is just the name and array, for embedding as a property. Since ToJson clears
        /// LastError first, a non-empty LastError after an item means that item failed, and the
        /// whole collection is abandoned with an empty string.
        /// </summary>
        public virtual string ToCollectionJson(IEnumerable<ZooBase> models, string rootName = "ZooBases", int indents = 0, bool isChildCollection = false)
        {
            if (!CanExportJson)
            {
                LastError = "User doesn't have permission to export a " + typeof(ZooBase).Name + " via Json.";
                return string.Empty;
            }

            LastError = string.Empty;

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
                    jsonModels.Add(ToJson(model, indents + 1));
                    if (!string.IsNullOrEmpty(LastError)) return string.Empty;
                }

                // Rendering all items before joining lets the last one go without a comma. An
                // empty sequence yields an empty array.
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
                LastError = string.Format("Error exporting collection of json for {0} - {1}", typeof(ZooBase).Name + "s", ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// Produces indented property lines without separators for ToJson to join; overrides call
        /// this and append their own lines. Id is a quoted GUID and strings are quoted through
        /// JsonEscape. Omission follows the XML body: no id for Guid.Empty, no string fields when
        /// empty, both dates always present.
        /// </summary>
        public virtual List<string> ToJsonProperties(ZooBase model, int indents)
        {
            LastError = string.Empty;

            if (!CanExportJson)
            {
                LastError = "User doesn't have permission to export a " + typeof(ZooBase).Name + " via Json.";
                return new List<string>();
            }

            var properties = new List<string>();

            try
            {
                // add properties 
                if (model.Id != Guid.Empty) properties.Add(new string('\t', indents + 1) + "\"id\":\"" + model.Id.ToString() + "\"");
                if (!string.IsNullOrEmpty(model.Name)) properties.Add(new string('\t', indents + 1) + "\"name\":\"" + JsonEscape(model.Name) + "\"");
                properties.Add(new string('\t', indents + 1) + "\"createdDate\":" + "\"" + TimeZoneInfo.ConvertTimeToUtc(model.CreatedDate, TimeZoneInfo.Local).ToString("M/d/yyyy h:mm:ss.fff tt", System.Globalization.CultureInfo.InvariantCulture) + "\"");
                if (!string.IsNullOrEmpty(model.CreatedBy)) properties.Add(new string('\t', indents + 1) + "\"createdBy\":\"" + JsonEscape(model.CreatedBy) + "\"");
                properties.Add(new string('\t', indents + 1) + "\"updatedDate\":" + "\"" + TimeZoneInfo.ConvertTimeToUtc(model.UpdatedDate, TimeZoneInfo.Local).ToString("M/d/yyyy h:mm:ss.fff tt", System.Globalization.CultureInfo.InvariantCulture) + "\"");
                if (!string.IsNullOrEmpty(model.UpdatedBy)) properties.Add(new string('\t', indents + 1) + "\"updatedBy\":\"" + JsonEscape(model.UpdatedBy) + "\"");
                // The whole Changes array goes in as one multi-line entry, so ToJson adds at most
                // a single comma after its closing bracket.
                if (model.Changes.Count > 0 && !Change.TrackingOff) properties.Add(ToJsonChanges(model, indents));
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting json properties for {0} - {1}", "ZooBase", ex.ToString());
            }
            finally
            {
            }

            return properties;
        }

        /// <summary>
        /// A value escaped for a JSON string (quotes, backslashes and control characters); null is written as empty.
        /// </summary>
        protected static string JsonEscape(string value)
        {
            return JsonEncodedText.Encode(value ?? "", JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString();
        }

        /// <summary>
        /// Writes the Changes key and a bracketed array with one object per change, Key unescaped
        /// and both values escaped. The closing bracket has no newline so the block joins like any
        /// other property. Denial or an exception returns an empty string.
        /// </summary>
        private string ToJsonChanges(ZooBase model, int indents = 0)
        {
            LastError = string.Empty;

            if (!CanExportJson)
            {
                LastError = "User doesn't have permission to export a " + typeof(ZooBase).Name + " via Json.";
                return string.Empty;
            }

            try
            {
                StringBuilder builder = new StringBuilder();
                builder.Append('\t', indents + 1);
                builder.AppendLine("\"Changes\":");
                builder.Append('\t', indents + 1);
                builder.AppendLine("[");
                // Two changes give two objects at indents + 2 with their fields at indents + 3;
                // only the first is followed by a comma.
                for (int i = 0; i < model.Changes.Count; i++)
                {
                    builder.AppendLine(new string('\t', indents + 2) + "{");
                    builder.AppendLine(new string('\t', indents + 3) + "\"Key\":\"" + model.Changes[i].Key + "\",");
                    builder.AppendLine(new string('\t', indents + 3) + "\"OriginalValue\":\"" + JsonEscape(model.Changes[i].OriginalValue) + "\",");
                    builder.AppendLine(new string('\t', indents + 3) + "\"CurrentValue\":\"" + JsonEscape(model.Changes[i].CurrentValue) + "\"");
                    builder.AppendLine(new string('\t', indents + 2) + "}" + (i < model.Changes.Count - 1 ? "," : ""));
                }
                builder.Append('\t', indents + 1);
                builder.Append("]");

                return builder.ToString();
            }
            catch (Exception ex)
            {
                LastError = string.Format("Error exporting collection of json for {0} - {1}", typeof(ZooBase).Name + "s", ex.ToString());
                return string.Empty;
            }
        }

        #endregion
    }
}
