/*
 * Configures one HTTP call: the URL, the method, query parameters, headers and a body whose form
 * is chosen by BodyType. Each parameter list is made of KeyValuePair entries that are resolved
 * against an object version. It extends the shared integration settings but puts IgnoreDataMember
 * on the inherited result members.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.VAF.Integrations.Common;
using Fenleno.ExtensionKit.VAF.Integrations.Common.Config;

namespace Fenleno.ExtensionKit.VAF.Integrations.Http.Config
{
	[DataContract]
	public class HttpSettings
		: Common.Config.IntegrationSettings
	{
		[DataMember(Order = 1, Name = "URL")]
		[JsonConfEditor(IsRequired = true, Label = "URL", HelpText = "URL to invoke. Do not specify query string in url, this is configured separately below).")]
		public string URL { get; set; }

		[DataMember(Order = 2, Name = "Method")]
		[JsonConfEditor(Label = "Method", IsRequired = false, DefaultValue = HttpMethod.GET, HelpText = "HTTP method to invoke.")]
		public HttpMethod Method { get; set; }

		/// <summary>
		/// These lists start empty rather than null when the object is constructed in code.
		/// </summary>
		[DataMember(Order = 3, Name = "QueryParameters")]
		[JsonConfEditor(Label = "Query parameters", ChildName = "Query parameter", HelpText = "Query string parameters.")]
		public IEnumerable<KeyValuePair> QueryParameters { get; set; } = new List<KeyValuePair>();

		[DataMember(Order = 4, Name = "Headers")]
		[JsonConfEditor(Label = "Headers", ChildName = "HTTP header", HelpText = "HTTP headers to send with the request.")]
		public IEnumerable<KeyValuePair> Headers { get; set; } = new List<KeyValuePair>();

		/// <summary>
		/// Its serialized key 'BodyType' and the values 'FormUrlEncoded', 'Raw' and 'Json' are what
		/// the ShowWhen expressions below match, so they must stay in step.
		/// </summary>
		[DataMember(Order = 5, Name = "BodyType")]
		[JsonConfEditor(Label = "Body type", IsRequired = false, DefaultValue = BodyType.None, HelpText = "If HTTP request has a body, its type.")]
		public BodyType BodyType { get; set; }

		/// <summary>
		/// The three body members share Order 6; which one the editor shows depends on BodyType.
		/// </summary>
		[DataMember(Order = 6, Name = "FormUrlEncoded")]
		[JsonConfEditor(Label = "Form URL encoded body", ChildName = "Parameter", Hidden = true, ShowWhen = ".parent._children{.key == 'BodyType' && .value == 'FormUrlEncoded' }", HelpText = "HTTP request body.")]
		public IEnumerable<KeyValuePair> FormUrlEncoded { get; set; } = new List<KeyValuePair>();

		[DataMember(Order = 6, Name = "RawBody")]
		[JsonConfEditor(Label = "Raw body", TypeEditor = "placeholderText", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'BodyType' && .value == 'Raw' }", HelpText = "HTTP request body.")]
		public string RawBody { get; set; }

		/// <summary>
		/// Unlike RawBody, this uses a plain multiline editor rather than the placeholderText
		/// editor.
		/// </summary>
		[DataMember(Order = 6, Name = "JsonBody")]
		[MultilineTextEditor(Label = "Json body", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'BodyType' && .value == 'Json' }", HelpText = "HTTP request body.")]
		public string JsonBody { get; set; }

		/// <summary>
		/// The three overrides only forward to the base properties; they add nothing but
		/// IgnoreDataMember to the inherited members.
		/// </summary>
		[IgnoreDataMember]
		public override ResultType ResultType
		{
			get { return base.ResultType; }
			set { base.ResultType = value; }
		}

		[IgnoreDataMember]
		public override MFIdentifier ResultObjectType
		{
			get { return base.ResultObjectType; }
			set { base.ResultObjectType = value; }
		}

		[IgnoreDataMember]
		public override MFIdentifier ResultObjectClass
		{
			get { return base.ResultObjectClass; }
			set { base.ResultObjectClass = value; }
		}

	}
}
