// Stand-in for MFilesAPI.PropertyValue (continued): GetValue<T> (Fenleno.VAF.Helpers).
using System;
using System.Globalization;

namespace MFilesAPI
{
    public partial class PropertyValue
    {
        /// <summary>The value converted to T (Nullable targets allowed); a NULL value gives default(T).</summary>
        public T GetValue<T>()
        {
            object v = TypedValue?.Value;
            if (v == null || v is DBNull) return default(T);
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsInstanceOfType(v)) return (T)v;
            return (T)System.Convert.ChangeType(v, target, CultureInfo.InvariantCulture);
        }
    }
}
