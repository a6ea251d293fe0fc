using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Config.Http
{
	/// <summary>
	/// HTTP body types.
	/// </summary>
	public enum BodyType
	{
		/// <summary>
		/// No body.
		/// </summary>
		[MFEnum(NameResourceKey = "BodyTypeNameResourceKey_BodyType_None")]
		None,
		/// <summary>
		/// Raw data.
		/// </summary>
		[MFEnum(NameResourceKey = "BodyTypeNameResourceKey_BodyType_Raw")]
		Raw,
        /// <summary>
        /// Json data.
        /// </summary>
        [MFEnum(NameResourceKey = "BodyTypeNameResourceKey_BodyType_Json")]
        Json,
        /// <summary>
        /// Xml data.
        /// </summary>
        [MFEnum(NameResourceKey = "BodyTypeNameResourceKey_BodyType_Xml")]
        Xml,
        /// <summary>
        /// Form url encoded.
        /// </summary>
        [MFEnum(NameResourceKey = "BodyTypeNameResourceKey_BodyType_FormUrlEncoded")]
        FormUrlEncoded
	}
}
