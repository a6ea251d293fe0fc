/*
 * Defines the serialized settings of one HTTP integration rule: the URL, method, query parameters,
 * headers, a body type and one body field per type, with a matching list of body variables for
 * Raw, Xml and Json bodies, plus a request timeout. The ShowWhen expressions in the editor
 * attributes show only the body field whose BodyType value matches. The variable lists are shown
 * only when a sibling Mode key is also Advanced. The three list properties start as empty lists so
 * they are not null before deserialization fills them. RequestTimeout starts at 60, the same as
 * its editor DefaultValue. The closing result overrides carry IgnoreDataMember, which keeps the
 * inherited result settings out of this block's serialized data.
 */
using System.Collections.Generic;
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Http.Variables;
using Fenleno.ExtensionKit.VAF.Config.Integrations;

namespace Fenleno.ExtensionKit.VAF.Config.Http
{
	/// <summary>
	/// Settings of HTTP integration rule.
	/// </summary>
	[DataContract]
	public class HttpSettings : IntegrationSettings
	{
		/// <summary>
		/// URL to invoke.
		/// </summary>
		[DataMember(Order=1, Name = "URL")]
        [JsonConfEditor(IsRequired = true, Label = "URL", HelpText = "URL to invoke. Do not specify query string in url, this is configured separately below).")]
		public string URL { get; set; }

		/// <summary>
		/// HTTP method to use.
		/// </summary>
		[DataMember(Order = 2 , Name="Method")]
		[JsonConfEditor(Label = "Method", IsRequired = false, DefaultValue=HttpMethod.GET, HelpText = "HTTP method to invoke.")]
		public HttpMethod Method { get; set; }


		/// <summary>
		/// HTTP query string parameters.
		/// </summary>
		[DataMember(Order = 3 , Name="QueryParameters")]
		[JsonConfEditor(Label = "Query parameters", ChildName = "Query parameter", HelpText = "Query string parameters.")]
		public IEnumerable<KeyValuePair> QueryParameters { get; set; } = new List<KeyValuePair>();

		/// <summary>
		/// HTTP headers.
		/// </summary>
		[DataMember(Order= 4 , Name="Headers")]
		[JsonConfEditor(Label = "Headers", ChildName = "HTTP header", HelpText = "HTTP headers to send with the request.")]
		public IEnumerable<KeyValuePair> Headers { get; set; } = new List<KeyValuePair>();
		/// <summary>
		/// Body type.
		/// </summary>
		[DataMember(Order= 5 , Name="BodyType")]
		[JsonConfEditor(Label = "Body type", IsRequired = false, DefaultValue=BodyType.None, HelpText = "If HTTP request has a body, its type.")]
		public BodyType BodyType { get; set; }

        /// <summary>
        /// Form URL encoded HTTP body.
        /// </summary>
        [DataMember(Order= 6 , Name="FormUrlEncoded")]
        [JsonConfEditor(Label = "Form URL encoded body", ChildName = "Parameter", Hidden = true, ShowWhen = ".parent._children{.key == 'BodyType' && .value == 'FormUrlEncoded' }", HelpText = "HTTP request body.")]
        public IEnumerable<KeyValuePair> FormUrlEncoded { get; set; } = new List<KeyValuePair>();


        /// <summary>
		/// Raw HTTP body.
		/// </summary>
		[DataMember(Order= 6 , Name="RawBody")]
		[JsonConfEditor(Label = "Raw body", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{.key == 'BodyType' && .value == 'Raw' } }", HelpText = "HTTP request body.")]
		public string RawBody { get; set; }

        /// <summary>
        /// Xml HTTP body.
        /// </summary>
        [DataMember(Order= 6 , Name="XmlBody")]
        [MultilineTextEditor(Label = "Xml body", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{.key == 'BodyType' && .value == 'Xml' } }", HelpText = "HTTP request body.")]
        public string XmlBody { get; set; }
        /// <summary>
        /// Json HTTP body.
        /// </summary>
        [DataMember(Order= 6 , Name="JsonBody")]
        [MultilineTextEditor(Label = "Json body", IsRequired = false, Hidden = true, ShowWhen = ".parent{ ._children{.key == 'BodyType' && .value == 'Json' } }", HelpText = "HTTP request body.")]
        public string JsonBody { get; set; }

		/// <summary>
		/// HTTP body variables.
		/// </summary>
		[DataMember(Order = 7 , Name="RawBodyVariables")]
		[JsonConfEditor(Label = "Body variables", IsRequired = false, Hidden = true, ChildName = "Variable", ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } && ._children{.key == 'BodyType' && .value == 'Raw' } }", HelpText = "Variables used in HTTP request body. \nVariables are prefixed with @ sign when used in HTTP body. Eq. to use variable named var, write @var.")]
		public IEnumerable<RawHttpBodyVariable> RawBodyVariables { get; set; }

        /// <summary>
        /// HTTP body variables.
        /// </summary>
        [DataMember(Order = 7 , Name="XmlBodyVariables")]
        [JsonConfEditor(Label = "Body variables", IsRequired = false, Hidden = true, ChildName = "Variable", ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } && ._children{.key == 'BodyType' && .value == 'Xml' } }", HelpText = "Variables used in HTTP request body. \nVariables are prefixed with @ sign when used in HTTP body. Eq. to use variable named var, write @var.")]
        public IEnumerable<XmlHttpBodyVariable> XmlBodyVariables { get; set; }
        /// <summary>
        /// HTTP body variables.
        /// </summary>
        [DataMember(Order = 7 , Name="JsonBodyVariables")]
        [JsonConfEditor(Label = "Body variables", IsRequired = false, Hidden = true, ChildName = "Variable", ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } && ._children{.key == 'BodyType' && .value == 'Json' } }", HelpText = "Variables used in HTTP request body. \nVariables are prefixed with @ sign when used in HTTP body. Eq. to use variable named var, write @var.")]
        public IEnumerable<JsonHttpBodyVariable> JsonBodyVariables { get; set; }
		/// <summary>
		/// Request timeout in seconds.
		/// </summary>
		[DataMember(Order = 8 , Name="RequestTimeout")]
		[JsonConfIntegerEditor(Label = "Request timeout (sec)", IsRequired = false,  DefaultValue=60, Hidden = true, Min = 0, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Advanced' } }", HelpText = "Request timeout. \nPlease note that when request is executed in event handler, its timeout should be smaller than 90 seconds because that is when m-files event will time out and any response received from server after 90 seconds will not be processed.")]
		public int RequestTimeout { get; set; } = 60;

		/// <summary>
		/// Result type. Can only be specified if transformation is specified. 
		/// </summary>
		[IgnoreDataMember]
		public override MFilesResultType ResultType
		{
			// Reads straight through to the base value. The override adds no logic of its own; it
			// exists to carry IgnoreDataMember, so this property is never read from or written to
			// the configuration data for an HTTP rule.
			get => base.ResultType;
			// Stores straight into the base property, so any code that sets ResultType on
			// HttpSettings still changes the inherited value. Only serialization skips it.
			// TargetProperty declares its own ResultType data member for each target property.
			set => base.ResultType = value;
		}

		/// <summary>
		/// Object type of results.
		/// </summary>
		[IgnoreDataMember]
		public override MFIdentifier ResultObjectType
		{
			// Reads the inherited object type unchanged. Because of IgnoreDataMember, a
			// deserialized HttpSettings never gets this value from configuration, so it keeps
			// whatever the base class or other code assigns.
			get => base.ResultObjectType;
			// Writes to the base property. The ignore attribute affects only serialization and not
			// runtime assignment, so values set in code stay visible through both HttpSettings and
			// its base type.
			set => base.ResultObjectType = value;
		}

		/// <summary>
		/// Object class of results.
		/// </summary>
		[IgnoreDataMember]
		public override MFIdentifier ResultObjectClass
		{
			// Returns the inherited object class. As with ResultObjectType, this setting is not
			// serialized here, and a per-property ResultObjectClass field exists on
			// TargetProperty.
			get => base.ResultObjectClass;
			// Passes the value to the base setter unchanged, keeping one shared backing value for
			// the class and its base, while it stays out of the serialized rule settings.
			set => base.ResultObjectClass = value;
		}
	}
}
