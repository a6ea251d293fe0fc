using System;

namespace Fenleno.ExtensionKit.VAF.Config.Http
{
#if CLIENT
    using System.Drawing.Design;
#endif

    #region Enums
    public enum BodyType
    {
        None = 0,
        FormUrlEncoded = 1,
        Json = 2,
        Xml = 3,
        Raw = 4
    }

    public enum HttpMethod
    {
        GET = 0,
        POST = 1,
        PUT = 2,
        DELETE = 3
    }

    public enum ResultCardinality
    {
        Single = 0,
        Array = 1
    }

    public enum ResultKind
    {
        Text = 0,
        Number = 1,
        Date = 2,
        Other = 3
    }

    public enum Transformation
    {
        None = 0,
        JsonPath = 1,
        XPath = 2
    }
    #endregion Enums
}
