/*
 * Holds the settings for one outgoing HTTP call and builds its request body. The settings are the
 * URL, method, query parameters, headers, timeout and a body selected by BodyType. The properties
 * are persisted through data contract serialization and laid out in the M-Files configuration
 * editor by their attributes. ShowWhen expressions show the body fields only for POST, PUT or
 * PATCH, and the body variable lists only when a sibling Mode value is Advanced. GetBody reads the
 * selected template and its variables and hands them to the body class for that type, which
 * resolves them against an object version. Three inherited result members are overridden only to
 * keep them out of serialization.
 */
using MFiles.VAF;
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;

using Newtonsoft.Json;

using System.Linq;
using System.Collections.Generic;
using System.Net.Http.Formatting;
using System.Runtime.Serialization;

using Fenleno.ExtensionKit.Common.Config;
using Fenleno.ExtensionKit.Common.Helpers;
using Fenleno.ExtensionKit.Common.Config.Http;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Integrations;
using Fenleno.ExtensionKit.Modules.HttpIntegration.HttpBodies;
using Fenleno.ExtensionKit.Common.Config.Http.Variables;
using Fenleno.ExtensionKit.Common.Config.Integrations.Events;
using Fenleno.ExtensionKit.Common.Config.Http.ResponseTransformation;
using Fenleno.ExtensionKit.Common.Config.Integrations.TimedEvents;

namespace Fenleno.ExtensionKit.Modules.HttpIntegration.Config
{
    /// <summary>
    /// Under DataContract only members marked DataMember are serialized, and their Name values are
    /// the stored keys. A property can be renamed freely, but changing a Name leaves existing saved
    /// configuration unread for that member.
    /// </summary>
    [DataContract]
    public class HttpSettings :
        IntegrationResultPropertyExt
    { 

        // Configuration
        #region Configuration

        [DataMember(Order = 1, Name = "URL")]
        [SecurityAttribute(ChangeBy = SecurityAttribute.UserLevel.SystemAdmin, ViewBy = SecurityAttribute.UserLevel.VaultAdmin)]
        [JsonConfEditorAttribute(
            IsRequired = false,
            Label = "URL",
            HelpText = "URL to invoke. Do not specify query string in url, this is configured separately below).")]
        public string URL { get; set; } 

        /// <summary>
        /// GET is set both as the editor default and as the initializer. The editor shows the
        /// first, while the second is what a newly constructed instance holds, so the two should
        /// agree.
        /// </summary>
        [DataMember(Order = 2, Name = "Method")]
        [JsonConfEditorAttribute(
            Label = "Method",
            IsRequired = false,
            DefaultValue = HttpMethod.GET,
            HelpText = "HTTP method to invoke.")]
        public HttpMethod Method { get; set; } = HttpMethod.GET;

        /// <summary>
        /// Each entry uses the KeyValuePair type from the common config library, not the framework
        /// struct. A freshly constructed instance starts with an empty list rather than null.
        /// </summary>
        [DataMember(Order = 3, Name = "QueryParameters")]
        [JsonConfEditorAttribute(
            Label = "Query parameters",
            ChildName = "Query parameter",
            HelpText = "Query string parameters.")]
        public IEnumerable<KeyValuePair> QueryParameters { get; set; } = new List<KeyValuePair>();

        /// <summary>
        /// Headers use the same library KeyValuePair type as the query parameters, and a new
        /// instance also starts with an empty list.
        /// </summary>
        [DataMember(Order = 4, Name = "Headers")]
        [JsonConfEditorAttribute(
            Label = "Headers",
            ChildName = "HTTP header",
            HelpText = "HTTP headers to send with the request.")]
        public IEnumerable<KeyValuePair> Headers { get; set; } = new List<KeyValuePair>();


        /// <summary>
        /// The ShowWhen test compares Method against the text 'POST', 'PUT' or 'PATCH'. It
        /// therefore depends on the enum member names, and renaming those members would hide this
        /// field.
        /// </summary>
        [DataMember(Order = 5, Name = "BodyType")]
        [JsonConfEditorAttribute(
            Label = "Body type",
            IsRequired = false,
            DefaultValue = BodyType.None,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'Method' && .value == 'POST' || .value == 'PUT' || .value == 'PATCH' }",
            HelpText = "If HTTP request has a body, its type.")]
        public BodyType BodyType { get; set; }

        /// <summary>
        /// The editor shows this only for Json or Xml bodies. GetBody does not read this property;
        /// it takes the flag from its caller's removeEmptyElements argument instead.
        /// </summary>
        [DataMember(Order = 6, Name = "RemoveEmptyBodyElements")]
        [JsonConfEditorAttribute(
            Label = "Remove empty elements from body",
            IsRequired = false,
            DefaultValue = false,
            Hidden = true,
            ShowWhen = ".parent._children{.key == 'BodyType' && .value == 'Json' || .value == 'Xml' }",
            HelpText = "Set to true to remove empty elements from body.")]
        public bool RemoveEmptyBodyElements { get; set; } = false;


        // BodyTypeÂ» FormUrlEncoded
        [DataMember(Order = 7, Name = "FormUrlEncoded")]
        [JsonConfEditorAttribute(
            Label = "Form URL encoded body",
            ChildName = "Parameter",
            Hidden = true,
            ShowWhen = ".parent{ " +
                            "._children{ " +
                                ".key == 'BodyType' && " +
                                ".value == 'FormUrlEncoded' " +
                            "} && " +
                            "._children{" + 
                                ".key == 'Method' && " +
                                ".value == 'POST' || " +
                                ".value == 'PUT' || " +
                                ".value == 'PATCH' " +
                            "} " +
                        "}",
            HelpText = "HTTP request body.")]
        public IEnumerable<KeyValuePair> FormUrlEncoded { get; set; } = new List<KeyValuePair>();

        // BodyTypeÂ» Raw
        [DataMember(Order = 7, Name = "RawBody")]
        [JsonConfEditorAttribute(
            Label = "Raw body",
            TypeEditor = "placeholderText",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ " +
                            "._children{ " +
                                ".key == 'BodyType' && " +
                                ".value == 'Raw' " +
                            "} && " +
                            "._children{" + 
                                ".key == 'Method' && " +
                                ".value == 'POST' || " +
                                ".value == 'PUT' || " +
                                ".value == 'PATCH' " +
                            "} " +
                        "}",
            HelpText = "HTTP request body.")]
        public string RawBody { get; set; }

        // BodyTypeÂ» Xml
        [DataMember(Order = 7, Name = "XmlBody")]
        [MultilineTextEditor(
            Label = "Xml body",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ " +
                            "._children{ " +
                                ".key == 'BodyType' && " +
                                ".value == 'Xml' " +
                            "} && " +
                            "._children{" + 
                                ".key == 'Method' && " +
                                ".value == 'POST' || " +
                                ".value == 'PUT' || " +
                                ".value == 'PATCH' " +
                            "} " +
                        "}",
            HelpText = "HTTP request body.")]
        public string XmlBody { get; set; }

        // BodyTypeÂ» Json
        [DataMember(Order = 7, Name = "JsonBody")]
        [MultilineTextEditor(
            Label = "Json body",
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent{ " +
                            "._children{ " +
                                ".key == 'BodyType' && " +
                                ".value == 'Json' " +
                            "} && " +
                            "._children{" + 
                                ".key == 'Method' && " +
                                ".value == 'POST' || " +
                                ".value == 'PUT' || " +
                                ".value == 'PATCH' " +
                            "} " +
                        "}",
            HelpText = "HTTP request body.")]
        public string JsonBody { get; set; }

        // BodyTypeÂ» Raw
        [DataMember(Order = 8, Name = "RawBodyVariables")]
        [JsonConfEditorAttribute(
            Label = "Body variables",
            IsRequired = false,
            Hidden = true,
            ChildName = "Variable",
            ShowWhen = ".parent{ " +
                            "._children{ " +
                                ".key == 'Mode' && " +
                                ".value == 'Advanced' " +
                            "} && " +
                            "._children{" +
                                ".key == 'BodyType' && " +
                                ".value == 'Raw' " +
                            "} &&" +
                            "._children{" + 
                                ".key == 'Method' && " +
                                ".value == 'POST' || " +
                                ".value == 'PUT' || " +
                                ".value == 'PATCH' " +
                            "} " +
                        "}",
            HelpText = "Variables used in HTTP request body. \nVariables are prefixed with @ sign when used in HTTP body. Eq. to use variable named var, write @var.")]
        public IEnumerable<RawHttpBodyVariable> RawBodyVariables { get; set; }
        // BodyTypeÂ» Xml
        [DataMember(Order = 8, Name = "XmlBodyVariables")]
        [JsonConfEditorAttribute(
            Label = "Body variables",
            IsRequired = false,
            Hidden = true,
            ChildName = "Variable",
            ShowWhen = ".parent{ " +
                            "._children{ " +
                                ".key == 'Mode' && " +
                                ".value == 'Advanced' " +
                            "} && " +
                            "._children{" +
                                ".key == 'BodyType' && " +
                                ".value == 'Xml' " +
                            "} &&" +
                            "._children{" + 
                                ".key == 'Method' && " +
                                ".value == 'POST' || " +
                                ".value == 'PUT' || " +
                                ".value == 'PATCH' " +
                            "} " +
                        "}",
            HelpText = "Variables used in HTTP request body. \nVariables are prefixed with @ sign when used in HTTP body. Eq. to use variable named var, write @var.")]
        public IEnumerable<XmlHttpBodyVariable> XmlBodyVariables { get; set; }
        // BodyTypeÂ» Json
        [DataMember(Order = 8, Name = "JsonBodyVariables")]
        [JsonConfEditorAttribute(
            Label = "Body variables",
            IsRequired = false,
            Hidden = true,
            ChildName = "Variable",
            ShowWhen = ".parent{ " +
                            "._children{ " +
                                ".key == 'Mode' && " +
                                ".value == 'Advanced' " +
                            "} && " +
                            "._children{" +
                                ".key == 'BodyType' && " +
                                ".value == 'Json' " +
                            "} &&" +
                            "._children{" + 
                                ".key == 'Method' && " +
                                ".value == 'POST' || " +
                                ".value == 'PUT' || " +
                                ".value == 'PATCH' " +
                            "} " +
                        "}",
            HelpText = "Variables used in HTTP request body. \nVariables are prefixed with @ sign when used in HTTP body. Eq. to use variable named var, write @var.")]
        public IEnumerable<JsonHttpBodyVariable> JsonBodyVariables { get; set; }

        /// <summary>
        /// The value is whole seconds, with 0 as the lowest value the editor accepts and 60 as the
        /// default. It is visible only in Advanced mode.
        /// </summary>
        [DataMember(Order = 9, Name = "RequestTimeout")]
        [JsonConfIntegerEditorAttribute(
            Label = "Request timeout (sec)",
            IsRequired = false,
            DefaultValue = 60,
            Hidden = true,
            Min = 0,
            ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }",
            HelpText = "Request timeout. \nPlease note that when request is executed in event handler, its timeout should be smaller than 90 seconds because that is when m-files event will time out and any response received from server after 90 seconds will not be processed.")]
        public int RequestTimeout { get; set; } = 60;

        /// <summary>
        /// IgnoreDataMember on the override removes ResultType from this class's serialized
        /// configuration. The accessors still read and write the base storage, so runtime behaviour
        /// is unchanged.
        /// </summary>
        [IgnoreDataMember]
        public override MFilesPropertyType ResultType
        {
            get => base.ResultType;
            set => base.ResultType = value;
        }

        /// <summary>
        /// Excluded from serialization in the same way as ResultType, while still forwarding to the
        /// base value.
        /// </summary>
        [IgnoreDataMember]
        public override MFIdentifier ResultObjectType
        { 
            get => base.ResultObjectType;
            set => base.ResultObjectType = value;
        }

        /// <summary>
        /// Excluded from serialization like the two members above; reads and writes pass through to
        /// the base class.
        /// </summary>
        [IgnoreDataMember]
        public override MFIdentifier ResultObjectClass
        { 
            get => base.ResultObjectClass; 
            set => base.ResultObjectClass = value; 
        }
        #endregion Configuration


        #region Methods
        #region Public
        /// <summary>
        /// Returns the request body text for obj, or null when no body applies. Each case pairs one
        /// template property with its matching variable list and lets the body class do the
        /// substitution.
        /// </summary>
        public string GetBody(ObjVerEx obj, bool removeEmptyElements)
        {
            var bodyType = BodyType;

            // Only the case for the current BodyType runs, so templates and variables that belong
            // to other body types are ignored even when they are filled in.
            switch (bodyType)
            {
                // Null signals that there is no body at all, which is different from an empty
                // string.
                case BodyType.None:
                    return null;

                case BodyType.FormUrlEncoded:
                    // If FormUrlEncoded is null, pairs is null. A null entry in the list stays
                    // null in the sequence, and the other entries are resolved against obj by
                    // ToKeyValuePair.
                    var pairs = FormUrlEncoded?.Select(p => p?.ToKeyValuePair(obj));

                    // The result is a JSON array of the resolved pairs, not a form-encoded string.
                    // When pairs is null, Json.NET returns the text "null".
                    return JsonConvert.SerializeObject(pairs);

                case BodyType.Json:
                    // The type and the property share the name JsonBody. C# resolves new JsonBody
                    // to the type and the argument JsonBody to the string property holding the
                    // template.
                    var json = new JsonBody(obj, JsonBody, JsonBodyVariables, removeEmptyElements);

                    return json.Text;

                // The Xml case uses the same pattern: XmlBody as the template, with
                // XmlBodyVariables and the caller's flag.
                case BodyType.Xml:
                    var xml = new XmlBody(obj, XmlBody, XmlBodyVariables, removeEmptyElements);

                    return xml.Text;

                // The Raw case is not given the removeEmptyElements flag, so raw bodies are never
                // stripped of empty elements.
                case BodyType.Raw:
                    var raw = new RawBody(obj, RawBody, RawBodyVariables);

                    return raw.Text;
            }

            // Reached only for a BodyType value that has no case, such as an undefined numeric
            // value, and it gives the same null result as None.
            return null;
        }
        #endregion Public
        #endregion Methods
    }
}
