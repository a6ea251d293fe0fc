using System;

namespace Fenleno.ExtensionKit.VAF.Config.Http.Parameters
{
#if CLIENT
    using System.Drawing.Design;
    using Fenleno.VAF.Helpers.Core.Client.PropertyGrid.UIEditors;
#endif

    #region Enums
    public enum HttpParameterType
    {
        Text = 0,
        Boolean = 1,
        Integer = 2,
        Decimal = 3,
        Date = 4,
        Time = 5,
        Timestamp = 6
    }

    public enum XmlPart
    {
        Element = 0,
        Attribute = 1
    }
    #endregion Enums
}
