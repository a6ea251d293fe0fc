// Stand-in for MFiles.VAF.Common.PropertyValueChange: one property compared between two versions.
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public enum PropertyValueChangeType
    {
        MFPropertyValueNoChange = 0, MFPropertyValueAdded = 1, MFPropertyValueRemoved = 2, MFPropertyValueModified = 3,
        NoChange = MFPropertyValueNoChange, Added = MFPropertyValueAdded, Removed = MFPropertyValueRemoved, Modified = MFPropertyValueModified
    }

    public partial class PropertyValueChange
    {
        public PropertyValueChange(PropertyValue oldValue, PropertyValue newValue) { OldValue = oldValue; NewValue = newValue; }
        public PropertyValue OldValue { get; }
        public PropertyValue NewValue { get; }
        public int PropertyDef => NewValue?.PropertyDef ?? OldValue?.PropertyDef ?? -1;
        public PropertyValueChangeType ChangeType
        {
            get
            {
                if (OldValue == null && NewValue == null) return PropertyValueChangeType.MFPropertyValueNoChange;
                if (OldValue == null) return PropertyValueChangeType.MFPropertyValueAdded;
                if (NewValue == null) return PropertyValueChangeType.MFPropertyValueRemoved;
                var a = OldValue.TypedValue; var b = NewValue.TypedValue;
                if (a == null || b == null) return a == b ? PropertyValueChangeType.MFPropertyValueNoChange : PropertyValueChangeType.MFPropertyValueModified;
                if (a.IsNULL() && b.IsNULL()) return PropertyValueChangeType.MFPropertyValueNoChange;
                return a.DataType == b.DataType && a.IsNULL() == b.IsNULL() && a.CompareTo(b) == 0
                    ? PropertyValueChangeType.MFPropertyValueNoChange : PropertyValueChangeType.MFPropertyValueModified;
            }
        }
    }
}
