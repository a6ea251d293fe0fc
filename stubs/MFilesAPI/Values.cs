// Stand-in for the value classes of the M-Files COM API (MFilesAPI): TypedValue, Lookup(s), PropertyValue(s), ObjID, ObjVer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MFilesAPI
{
    public partial class Lookup
    {
        public int Item { get; set; }
        public int ObjectType { get; set; }
        public int Version { get; set; } = -1;
        public string DisplayValue { get; set; } = "";
        public string DisplayID { get; set; }
        public string ItemGUID { get; set; }
        public bool Deleted { get; set; }
        public bool Hidden { get; set; }
        public int ObjectFlags { get; set; }
        public int ExtensionSourceID { get; set; }

        public Lookup Clone() => (Lookup)MemberwiseClone();
        /// <summary>
        /// CloneFrom copies every property except ObjectFlags and ExtensionSourceID, so those two
        /// keep this lookup's old values; the real Lookup.CloneFrom copies the whole source lookup,
        /// and Clone above copies all fields here too.
        /// </summary>
        public void CloneFrom(Lookup other) { Item = other.Item; ObjectType = other.ObjectType; Version = other.Version; DisplayValue = other.DisplayValue; DisplayID = other.DisplayID; ItemGUID = other.ItemGUID; Deleted = other.Deleted; Hidden = other.Hidden; }
        public override string ToString() => DisplayValue ?? Item.ToString();
    }
    public partial class LookupClass : Lookup { }

    public partial class Lookups : MFCollection<Lookup>
    {
        public Lookups Clone() { var c = new Lookups(); foreach (var l in list) c.list.Add(l?.Clone()); return c; }
        public void CloneFrom(Lookups other) { list.Clear(); foreach (var l in other) list.Add(l?.Clone()); }
        public int GetLookupIndexByItem(int item) { for (int i = 0; i < list.Count; i++) if (list[i].Item == item) return i + 1; return -1; }
        public Lookup GetLookupByItem(int item) => list.FirstOrDefault(l => l.Item == item) ?? throw Err.Fail("Not found: lookup item " + item);
    }
    public partial class LookupsClass : Lookups { }

    public partial class TypedValue
    {
        private object value;

        public MFDataType DataType { get; private set; }

        /// <summary>The raw value: string, int, long, double, bool, DateTime, Lookup (single) or Lookups (multi).</summary>
        public dynamic Value
        {
            get
            {
                if (value is Lookup l) return l.Item;
                if (value is Lookups ls) return ls.Select(x => (object)x.Item).ToArray();
                return value;
            }
            set => SetValue(DataType, value);
        }

        public string DisplayValue
        {
            get => GetValueAsLocalizedText();
            set { if (DataType == MFDataType.MFDatatypeText || DataType == MFDataType.MFDatatypeMultiLineText) this.value = value; }
        }

        public bool IsNULL()
        {
            if (value == null) return true;
            if (value is string s) return s.Length == 0;
            if (value is Lookups ls) return ls.Count == 0;
            return false;
        }

        public bool IsUninitialized() => DataType == MFDataType.MFDatatypeUninitialized;

        public void SetValueToNULL(MFDataType dataType) { DataType = dataType; value = null; }

        public void SetValueToLookup(Lookup lookup) { DataType = MFDataType.MFDatatypeLookup; value = lookup?.Clone(); }

        public void SetValueToMultiSelectLookup(Lookups lookups) { DataType = MFDataType.MFDatatypeMultiSelectLookup; value = lookups?.Clone() ?? new Lookups(); }

        public void SetValue(MFDataType dataType, object newValue)
        {
            DataType = dataType;
            value = Convert(dataType, newValue);
        }

        internal object RawValue => value;

        private static object Convert(MFDataType dataType, object v)
        {
            if (v == null || v is DBNull) return null;
            if (v is TypedValue tv) v = tv.value;
            var inv = CultureInfo.InvariantCulture;
            switch (dataType)
            {
                case MFDataType.MFDatatypeUninitialized:
                    return v;
                case MFDataType.MFDatatypeText:
                case MFDataType.MFDatatypeMultiLineText:
                    return v is IFormattable f ? f.ToString(null, inv) : v.ToString();
                case MFDataType.MFDatatypeInteger:
                    if (v is string si) return si.Trim().Length == 0 ? null : (object)int.Parse(si.Trim(), NumberStyles.Any, inv);
                    return System.Convert.ToInt32(v, inv);
                case MFDataType.MFDatatypeInteger64:
                    if (v is string sl) return sl.Trim().Length == 0 ? null : (object)long.Parse(sl.Trim(), NumberStyles.Any, inv);
                    return System.Convert.ToInt64(v, inv);
                case MFDataType.MFDatatypeFloating:
                    if (v is string sd) return sd.Trim().Length == 0 ? null : (object)double.Parse(sd.Trim(), NumberStyles.Any, inv);
                    return System.Convert.ToDouble(v, inv);
                case MFDataType.MFDatatypeBoolean:
                    if (v is string sb)
                    {
                        var t = sb.Trim().ToLowerInvariant();
                        if (t.Length == 0) return null;
                        return t == "true" || t == "yes" || t == "1";
                    }
                    return System.Convert.ToBoolean(v, inv);
                case MFDataType.MFDatatypeDate:
                    return ToDate(v).Date;
                case MFDataType.MFDatatypeTime:
                    if (v is TimeSpan ts) return DateTime.MinValue.Add(ts);
                    return ToDate(v);
                case MFDataType.MFDatatypeTimestamp:
                case MFDataType.MFDatatypeFILETIME:
                    if (v is Timestamp stamp) return stamp.ToDateTime();
                    return ToDate(v);
                case MFDataType.MFDatatypeLookup:
                    if (v is Lookup l) return l.Clone();
                    if (v is Lookups ls1) return ls1.Count == 0 ? null : ls1[1].Clone();
                    if (v is string s1 && s1.Trim().Length == 0) return null;
                    return new Lookup { Item = System.Convert.ToInt32(v, inv) };
                case MFDataType.MFDatatypeMultiSelectLookup:
                    {
                        var result = new Lookups();
                        if (v is Lookups ls) return ls.Clone();
                        if (v is Lookup one) { result.Add(-1, one.Clone()); return result; }
                        if (v is string s)
                        {
                            foreach (var part in s.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                                if (part.Trim().Length > 0) result.Add(-1, new Lookup { Item = int.Parse(part.Trim(), NumberStyles.Integer, inv) });
                            return result;
                        }
                        if (v is IEnumerable e && !(v is string))
                        {
                            foreach (var x in e)
                            {
                                if (x == null) continue;
                                result.Add(-1, x is Lookup lx ? lx.Clone() : new Lookup { Item = System.Convert.ToInt32(x, inv) });
                            }
                            return result;
                        }
                        result.Add(-1, new Lookup { Item = System.Convert.ToInt32(v, inv) });
                        return result;
                    }
                default:
                    return v;
            }
        }

        private static DateTime ToDate(object v)
        {
            if (v is DateTime d) return d;
            if (v is DateTimeOffset o) return o.DateTime;
            if (v is string s) return DateTime.Parse(s, CultureInfo.InvariantCulture);
            return System.Convert.ToDateTime(v, CultureInfo.InvariantCulture);
        }

        public Lookup GetValueAsLookup()
        {
            if (value is Lookup l) return l;
            if (value is Lookups ls && ls.Count > 0) return ls[1];
            if (DataType == MFDataType.MFDatatypeLookup || DataType == MFDataType.MFDatatypeMultiSelectLookup) return null;
            throw Err.Fail("The value is not a lookup (" + DataType + ").");
        }

        public Lookups GetValueAsLookups()
        {
            if (value is Lookups ls) return ls;
            var r = new Lookups();
            if (value is Lookup l) r.Add(-1, l);
            return r;
        }

        public int GetLookupID()
        {
            var l = value is Lookup one ? one : (value is Lookups ls && ls.Count > 0 ? ls[1] : null);
            return l?.Item ?? -1;
        }

        public Timestamp GetValueAsTimestamp() => value is DateTime d ? Timestamp.FromDateTime(d) : new Timestamp();

        public string GetValueAsUnlocalizedText() => Format(CultureInfo.InvariantCulture, true);

        public string GetValueAsLocalizedText() => Format(CultureInfo.CurrentCulture, false);

        private string Format(CultureInfo culture, bool unlocalized)
        {
            if (value == null) return "";
            switch (value)
            {
                case Lookup l: return l.DisplayValue ?? l.Item.ToString(culture);
                case Lookups ls: return string.Join("; ", ls.Select(x => x.DisplayValue ?? x.Item.ToString(culture)));
                case bool b: return unlocalized ? (b ? "true" : "false") : (b ? "Yes" : "No");
                case DateTime d:
                    if (DataType == MFDataType.MFDatatypeDate) return unlocalized ? d.ToString("yyyy-MM-dd", culture) : d.ToString("d", culture);
                    if (DataType == MFDataType.MFDatatypeTime) return d.ToString(unlocalized ? "HH:mm:ss" : "T", culture);
                    return unlocalized ? d.ToString("yyyy-MM-dd HH:mm:ss", culture) : d.ToString("g", culture);
                case IFormattable f: return f.ToString(null, culture);
                default: return value.ToString();
            }
        }

        public TypedValue Clone()
        {
            var c = new TypedValue();
            c.CloneFrom(this);
            return c;
        }

        public void CloneFrom(TypedValue other)
        {
            DataType = other.DataType;
            value = other.value is Lookup l ? l.Clone() : other.value is Lookups ls ? ls.Clone() : other.value;
        }

        /// <summary>Orders two values of the same kind (used by searches).</summary>
        public int CompareTo(TypedValue other) => Compare(this, other);

        internal static int Compare(TypedValue a, TypedValue b)
        {
            var x = a?.value; var y = b?.value;
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            if (x is Lookup lx) x = lx.Item;
            if (y is Lookup ly) y = ly.Item;
            if (x is string || y is string) return string.Compare(a.GetValueAsUnlocalizedText(), b.GetValueAsUnlocalizedText(), StringComparison.OrdinalIgnoreCase);
            if (x is DateTime dx && y is DateTime dy) return dx.CompareTo(dy);
            if (x is bool bx && y is bool by) return bx.CompareTo(by);
            if (x is IConvertible && y is IConvertible)
                return System.Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(System.Convert.ToDouble(y, CultureInfo.InvariantCulture));
            return string.Compare(a.GetValueAsUnlocalizedText(), b.GetValueAsUnlocalizedText(), StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString() => GetValueAsUnlocalizedText();
    }
    public partial class TypedValueClass : TypedValue { }

    public partial class TypedValues : MFCollection<TypedValue> { }

    /// <summary>A date and time split into parts.</summary>
    public partial class Timestamp
    {
        public int Year { get; set; } = 1; public int Month { get; set; } = 1; public int Day { get; set; } = 1;
        public int Hour { get; set; } public int Minute { get; set; } public int Second { get; set; } public int Fraction { get; set; }
        public static Timestamp FromDateTime(DateTime d) => new Timestamp { Year = d.Year, Month = d.Month, Day = d.Day, Hour = d.Hour, Minute = d.Minute, Second = d.Second, Fraction = d.Millisecond * 1000000 };
        public DateTime ToDateTime() => new DateTime(Year, Month, Day, Hour, Minute, Second).AddMilliseconds(Fraction / 1000000);
        public object GetValue() => ToDateTime();
        public void SetValue(object value) { var d = System.Convert.ToDateTime(value, CultureInfo.InvariantCulture); var t = FromDateTime(d); Year = t.Year; Month = t.Month; Day = t.Day; Hour = t.Hour; Minute = t.Minute; Second = t.Second; Fraction = t.Fraction; }
        public Timestamp UtcToLocalTime() => FromDateTime(DateTime.SpecifyKind(ToDateTime(), DateTimeKind.Utc).ToLocalTime());
        public Timestamp LocalTimeToUtc() => FromDateTime(ToDateTime().ToUniversalTime());
    }

    public partial class PropertyValue
    {
        public int PropertyDef { get; set; }
        public TypedValue TypedValue { get; set; } = new TypedValue();
        /// <summary>The value (same object as TypedValue).</summary>
        public TypedValue Value { get => TypedValue; set => TypedValue = value; }

        public string GetValueAsLocalizedText() => TypedValue?.GetValueAsLocalizedText() ?? "";
        public string GetValueAsUnlocalizedText() => TypedValue?.GetValueAsUnlocalizedText() ?? "";

        public PropertyValue Clone() => new PropertyValue { PropertyDef = PropertyDef, TypedValue = TypedValue?.Clone() };
        public void CloneFrom(PropertyValue other) { PropertyDef = other.PropertyDef; TypedValue = other.TypedValue?.Clone(); }
        public override string ToString() => PropertyDef + "=" + TypedValue?.GetValueAsUnlocalizedText();
    }
    public partial class PropertyValueClass : PropertyValue { }

    public partial class PropertyValues : MFCollection<PropertyValue>
    {
        /// <summary>1-based index of the property, -1 when absent.</summary>
        public int IndexOf(int propertyDef)
        {
            for (int i = 0; i < list.Count; i++) if (list[i].PropertyDef == propertyDef) return i + 1;
            return -1;
        }

        public PropertyValue SearchForProperty(int propertyDef)
        {
            var i = IndexOf(propertyDef);
            if (i < 0) throw Err.Fail("Not found. The property " + propertyDef + " is not among the property values.");
            return list[i - 1];
        }

        public PropertyValue SearchForPropertyEx(int propertyDef, bool returnNullIfNotFound)
        {
            var i = IndexOf(propertyDef);
            if (i < 0) return returnNullIfNotFound ? null : SearchForProperty(propertyDef);
            return list[i - 1];
        }

        public PropertyValue SearchForPropertyByAlias(Vault vault, string alias, bool returnNullIfNotFound)
        {
            var id = vault.PropertyDefOperations.GetPropertyDefIDByAlias(alias);
            return id < 0 ? (returnNullIfNotFound ? null : throw Err.Fail("Not found: property alias " + alias)) : SearchForPropertyEx(id, returnNullIfNotFound);
        }

        public PropertyValues Clone() { var c = new PropertyValues(); foreach (var p in list) c.list.Add(p.Clone()); return c; }
        public void CloneFrom(PropertyValues other) { list.Clear(); foreach (var p in other) list.Add(p.Clone()); }

        /// <summary>Sets the property (replacing any earlier value of the same definition).</summary>
        internal void SetOrAdd(PropertyValue pv)
        {
            var i = IndexOf(pv.PropertyDef);
            if (i < 0) list.Add(pv.Clone()); else list[i - 1] = pv.Clone();
        }
    }
    public partial class PropertyValuesClass : PropertyValues { }

    public partial class ObjID
    {
        public int Type { get; set; }
        public int ID { get; set; }
        public void SetIDs(int objType, int id) { Type = objType; ID = id; }
        public ObjID Clone() => new ObjID { Type = Type, ID = ID };
        public void CloneFrom(ObjID other) { Type = other.Type; ID = other.ID; }
        public override bool Equals(object obj) => obj is ObjID o && o.Type == Type && o.ID == ID;
        public override int GetHashCode() => Type * 397 ^ ID;
        public override string ToString() => "(" + Type + "-" + ID + ")";
    }
    public partial class ObjIDClass : ObjID { }

    public partial class ObjVer
    {
        public int Type { get; set; }
        public int ID { get; set; }
        public int Version { get; set; } = -1;
        public ObjID ObjID => new ObjID { Type = Type, ID = ID };

        public void SetIDs(int objType, int id, int version) { Type = objType; ID = id; Version = version; }
        public void SetObjIDAndVersion(ObjID objID, int version) { Type = objID.Type; ID = objID.ID; Version = version; }
        public ObjVer Clone() => new ObjVer { Type = Type, ID = ID, Version = Version };
        public void CloneFrom(ObjVer other) { Type = other.Type; ID = other.ID; Version = other.Version; }
        public override bool Equals(object obj) => obj is ObjVer o && o.Type == Type && o.ID == ID && o.Version == Version;
        public override int GetHashCode() => (Type * 397 ^ ID) * 397 ^ Version;
        public override string ToString() => "(" + Type + "-" + ID + "-" + Version + ")";
    }
    public partial class ObjVerClass : ObjVer { }

    /// <summary>COM-style failure of an M-Files operation (the real API raises COMException).</summary>
    internal static partial class Err
    {
        public static System.Runtime.InteropServices.COMException Fail(string message) => new System.Runtime.InteropServices.COMException(message, unchecked((int)0x8004000B));
        public static System.Runtime.InteropServices.COMException NotFound(string what) => new System.Runtime.InteropServices.COMException("Not found. " + what, unchecked((int)0x8004000B));
    }
}
