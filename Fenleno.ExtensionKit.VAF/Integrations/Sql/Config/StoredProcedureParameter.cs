/*
 * Holds one configured stored procedure parameter, serialized as a data contract and edited in the
 * configuration editor, where each ShowWhen expression reveals only the value field that matches
 * the chosen Mode and Type. GetValue routes on Type to a per-group getter. Each getter returns its
 * static field in Static mode. In Dynamic mode it resolves a value against the given object
 * version through GetDynamicValue, either by evaluating an expression text or by reading
 * DynamicPropertyValue. Equality and hashing cover the name, mode, type, expression text and every
 * static value field, but not DynamicType or DynamicPropertyValue.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.TypedValue;


namespace Fenleno.ExtensionKit.VAF.Integrations.Sql.Config
{
	/// <summary>
	/// NameMember makes the editor label each entry in a parameter list by its Name value.
	/// </summary>
	[DataContract( Name = "StoredProcedureParameter" )]
	[JsonConfEditor( NameMember = nameof( Name ) )]
	public class StoredProcedureParameter : IEquatable<StoredProcedureParameter>
	{
		/// <summary>
		/// Name also appears in the exception text GetValue throws when Mode is missing.
		/// </summary>
		[DataMember( Name = "Name", Order = 0 ), JsonConfEditor( Label = "Name", HelpText = "Parameter name.", IsRequired = true )]
		public string Name { get; set; }

		/// <summary>
		/// Type picks both the getter GetValue calls and the static value field the editor shows,
		/// so the two switch groupings must stay in step with the ShowWhen lists below.
		/// </summary>
		[DataMember( Name = "Type", Order = 1 ), JsonConfEditor( Label = "Database type", HelpText = "Parameter database type.", IsRequired = true )]
		public DbType Type { get; set; }

		/// <summary>
		/// Nullable so an unset mode can be detected: GetValue throws before any getter runs, which
		/// lets every getter switch on Mode without a null case.
		/// </summary>
		[DataMember( Name = "Mode", Order = 2 ), JsonConfEditor( Label = "Mode", HelpText = "Parameter mode.", IsRequired = true )]
		public ParameterMode? Mode { get; set; }
		public enum ParameterMode { Static, Dynamic }

		/// <summary>
		/// Only read in Dynamic mode, where GetDynamicValue and GetObjectValue throw if it is null.
		/// </summary>
		[DataMember( Name = "DynamicParameterType", Order = 3 ), JsonConfEditor( Label = "Dynamic parameter type", HelpText = "Dynamic parameter type.", Hidden = true, ShowWhen =".parent._children{ .key == 'Mode' && .value == 'Dynamic' }" )]
		public DynamicParameterType? DynamicType { get; set; }
		public enum DynamicParameterType { Expression, Property }

		/// <summary>
		/// Read when DynamicType is Property; a null value here makes the parameter resolve to null
		/// instead of throwing.
		/// </summary>
		[DataMember( Name = "DynamicProperty", Order = 4 ), JsonConfEditor( Label = "Value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DynamicParameterType' && .value == 'Property' } }" )]
		public DynamicProperty DynamicPropertyValue { get; set; }

		/// <summary>
		/// Expression text handed to CreateDynamicTypedValue, together with the MFiles data type
		/// that matches the parameter's DbType group.
		/// </summary>
		[DataMember( Name = "DynamicValue", Order = 10 ), JsonConfEditor( TypeEditor = "placeholderText", Label = "Value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent{ ._children{ .key == 'Mode' && .value == 'Dynamic' } && ._children{ .key == 'DynamicParameterType' && .value == 'Expression' } }" )]
		public string DynamicValue { get; set; }

		/// <summary>
		/// Guid and Xml parameters also read this string, so a static Guid is returned as text
		/// rather than as a Guid.
		/// </summary>
		[DataMember( Name = "StringValue", Order = 10 ), TextEditor( Label = "Value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && (.value == 'String' || .value == 'AnsiString' || .value == 'StringFixedLength' || .value == 'AnsiStringFixedLength' || .value == 'Guid' || .value == 'Xml') } }" )]
		public string StringValue { get; set; }

		/// <summary>
		/// Returned as a boxed nullable bool, so an unset value yields null.
		/// </summary>
		[DataMember( Name = "BooleanValue", Order = 10 ), JsonConfEditor( Label = "Value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Boolean' } }" )]
		public bool? BooleanValue { get; set; }

		[DataMember( Name = "DateValue", Order = 10 ), JsonConfEditor( Label = "Value", HelpText = "Parameter value.", TypeEditor = "date", Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Date' } }" )]
		public DateTime? DateValue { get; set; }

		/// <summary>
		/// Editor uses a time picker; the static value is returned as a TimeSpan.
		/// </summary>
		[DataMember( Name = "TimeValue", Order = 10 ), JsonConfEditor( Label = "Value", HelpText = "Parameter value.", TypeEditor = "time", Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && .value == 'Time' } }" )]
		public TimeSpan? TimeValue { get; set; }

		[DataMember( Name = "DateTimeValue", Order = 10 ), JsonConfEditor( Label = "Value", HelpText = "Parameter value.", TypeEditor = "timestamp", Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && (.value == 'DateTime' || .value == 'DateTime2' || .value == 'DateTimeOffset') } }" )]
		public DateTime? DateTimeValue { get; set; }

		/// <summary>
		/// Every integer type shares this long, so a static Byte configured as 300 is returned as
		/// the long 300; no narrowing to the declared type happens here.
		/// </summary>
		[DataMember( Name = "IntValue", Order = 10 ), JsonConfIntegerEditor( Label = "Value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && (.value == 'Byte' || .value == 'SByte' || .value == 'Int16' || .value == 'UInt16' || .value == 'Int32' || .value == 'UInt32' || .value == 'Int64' || .value == 'UInt64') } }" )]
		public long? IntValue { get; set; }

		/// <summary>
		/// Static values for every type in this group are held as a double, which keeps about
		/// fifteen significant digits.
		/// </summary>
		[DataMember( Name = "FloatValue", Order = 10 ), JsonConfFloatEditor( Label = "Value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && (.value == 'Currency' || .value == 'Single' || .value == 'Decimal' || .value == 'Double' || .value == 'VarNumeric') } }" )]
		public double? FloatValue { get; set; }

		/// <summary>
		/// Besides Object and Binary, the static branch of GetObjectValue returns this value
		/// unchanged.
		/// </summary>
		[DataMember( Name = "ObjectValue", Order = 10 ), TextEditor( Label = "Value", HelpText = "Parameter value.", Hidden = true, ShowWhen = ".parent { ._children{ .key == 'Mode' && .value != 'Dynamic' } && ._children{ .key == 'Type' && (.value == 'Object' || .value == 'Binary') } }" )]
		public object ObjectValue { get; set; }

		/// <summary>
		/// The Mode check comes first so a missing mode fails with the parameter's name rather than
		/// deep in a getter. Example: Type Int32, Mode Static, IntValue 5 returns a boxed long 5;
		/// an unset static field returns null.
		/// </summary>
		public object GetValue( MFiles.VAF.Common.ObjVerEx obj )
		{
			if (!Mode.HasValue)
			{
				throw new Exception( "Parameter mode not set for parameter '" + Name + "'." );
			}
			switch (Type)
			{
				case DbType.AnsiString:
				case DbType.Guid:
				case DbType.String:
				case DbType.AnsiStringFixedLength:
				case DbType.StringFixedLength:
				case DbType.Xml:
					return GetTextValue( obj );
				case DbType.Boolean:
					return GetBooleanValue( obj );
				case DbType.Date:
					return GetDateValue( obj );
				case DbType.Time:
					return GetTimeValue( obj );
				case DbType.DateTime:
				case DbType.DateTime2:
				case DbType.DateTimeOffset:
					return GetDateTimeValue( obj );
				case DbType.Byte:
				case DbType.Int16:
				case DbType.Int32:
				case DbType.Int64:
				case DbType.SByte:
				case DbType.UInt16:
				case DbType.UInt32:
				case DbType.UInt64:
					return GetIntValue( obj );
				case DbType.Currency:
				case DbType.Decimal:
				case DbType.Double:
				case DbType.Single:
				case DbType.VarNumeric:
					return GetFloatValue( obj );
				// Of the DbType members, only Binary and Object reach this branch.
				default:
					return GetObjectValue( obj );
			}
		}

		/// <summary>
		/// Repeats GetDynamicValue inline, always evaluating expressions as text; any DynamicType
		/// other than Expression falls into the property branch instead of throwing.
		/// </summary>
		private object GetObjectValue( MFiles.VAF.Common.ObjVerEx obj )
		{
			switch (Mode )
			{
				case ParameterMode.Static:
					return ObjectValue;
				case ParameterMode.Dynamic:
					if ((!DynamicType.HasValue))
					{
						throw new Exception( "Dynamic parameter type is not set in configuration!" );
					}
					if (DynamicType == DynamicParameterType.Expression)
					{
						return obj.CreateDynamicTypedValue( this.DynamicValue, MFilesAPI.MFDataType.MFDatatypeText, -1 ).Value;
					}
					else
					{
						return DynamicPropertyValue != null ? DynamicPropertyValue.GetValue( obj ) : null;
					}
				
				// Reachable only for a Mode value outside the two enum members, since GetValue
				// already rejects null.
				default:
					throw new Exception( String.Format( "Unrecognized {0} type: {1}.", typeof( StoredProcedureParameter.ParameterMode ), Mode ) );
			}
		}

		/// <summary>
		/// Text-like types share this getter; in Dynamic mode the expression result is requested as
		/// MFiles text.
		/// </summary>
		private object GetTextValue( MFiles.VAF.Common.ObjVerEx obj )
		{
			switch (Mode)
			{
				case ParameterMode.Static:
					return StringValue;
				case ParameterMode.Dynamic:
					// Every getter in this class passes -1 as vlid.
					return GetDynamicValue( obj, MFilesAPI.MFDataType.MFDatatypeText, -1 );

				default:
					throw new Exception( String.Format( "Unrecognized {0} type: {1}.", typeof( StoredProcedureParameter.ParameterMode ), Mode ) );
			}
		}

		/// <summary>
		/// Dynamic values are requested as MFiles integers, and static ones come back as the shared
		/// long.
		/// </summary>
		private object GetIntValue( MFiles.VAF.Common.ObjVerEx obj )
		{
			switch (Mode)
			{
				case ParameterMode.Static:
					return IntValue;
				case ParameterMode.Dynamic:
					return GetDynamicValue( obj, MFilesAPI.MFDataType.MFDatatypeInteger, -1 );

				default:
					throw new Exception( String.Format( "Unrecognized {0} type: {1}.", typeof( StoredProcedureParameter.ParameterMode ), Mode ) );
			}
		}

		/// <summary>
		/// Dynamic values are requested as MFiles booleans.
		/// </summary>
		private object GetBooleanValue( MFiles.VAF.Common.ObjVerEx obj )
		{
			switch (Mode)
			{
				case ParameterMode.Static:
					return BooleanValue;
				case ParameterMode.Dynamic:
					return GetDynamicValue( obj, MFilesAPI.MFDataType.MFDatatypeBoolean, -1 );

				default:
					throw new Exception( String.Format( "Unrecognized {0} type: {1}.", typeof( StoredProcedureParameter.ParameterMode ), Mode ) );
			}
		}

		/// <summary>
		/// Static values are returned as a boxed double even when Type is Decimal or Currency.
		/// </summary>
		private object GetFloatValue( MFiles.VAF.Common.ObjVerEx obj )
		{
			switch (Mode)
			{
				case ParameterMode.Static:
					return FloatValue;
				case ParameterMode.Dynamic:
					return GetDynamicValue( obj, MFilesAPI.MFDataType.MFDatatypeFloating, -1 );

				default:
					throw new Exception( String.Format( "Unrecognized {0} type: {1}.", typeof( StoredProcedureParameter.ParameterMode ), Mode ) );
			}
		}

		/// <summary>
		/// Dynamic values are requested as MFiles dates, and static ones come back as the nullable
		/// DateTime.
		/// </summary>
		private object GetDateValue( MFiles.VAF.Common.ObjVerEx obj )
		{
			switch (Mode)
			{
				case ParameterMode.Static:
					return DateValue;
				case ParameterMode.Dynamic:
					return GetDynamicValue( obj, MFilesAPI.MFDataType.MFDatatypeDate, -1 );

				default:
					throw new Exception( String.Format( "Unrecognized {0} type: {1}.", typeof( StoredProcedureParameter.ParameterMode ), Mode ) );
			}
		}

		/// <summary>
		/// DateTime, DateTime2 and DateTimeOffset all resolve here; dynamic values are requested as
		/// MFiles timestamps.
		/// </summary>
		private object GetDateTimeValue( MFiles.VAF.Common.ObjVerEx obj )
		{
			switch (Mode)
			{
				case ParameterMode.Static:
					return DateTimeValue;
				case ParameterMode.Dynamic:
					return GetDynamicValue( obj, MFilesAPI.MFDataType.MFDatatypeTimestamp, -1 );

				default:
					throw new Exception( String.Format( "Unrecognized {0} type: {1}.", typeof( StoredProcedureParameter.ParameterMode ), Mode ) );
			}
		}

		/// <summary>
		/// Dynamic values are requested as MFiles time values.
		/// </summary>
		private object GetTimeValue( MFiles.VAF.Common.ObjVerEx obj )
		{
			switch (Mode)
			{
				case ParameterMode.Static:
					return TimeValue;
				case ParameterMode.Dynamic:
					return GetDynamicValue( obj, MFilesAPI.MFDataType.MFDatatypeTime, -1 );

				default:
					throw new Exception( String.Format( "Unrecognized {0} type: {1}.", typeof( StoredProcedureParameter.ParameterMode ), Mode ) );
			}
		}

		/// <summary>
		/// Shared dynamic path for every getter except GetObjectValue. dataType tells
		/// CreateDynamicTypedValue which MFiles type the expression result should take, and Value
		/// unwraps it. The property branch ignores both dataType and vlid.
		/// </summary>
		private object GetDynamicValue(
			MFiles.VAF.Common.ObjVerEx obj,
			MFilesAPI.MFDataType dataType,
			int vlid )
		{
			if ((!DynamicType.HasValue))
			{
				throw new Exception( "Dynamic parameter type is not set in configuration!" );
			}
			switch (DynamicType )
			{
				case DynamicParameterType.Expression:  
						return obj.CreateDynamicTypedValue( DynamicValue, dataType, vlid ).Value;
        case DynamicParameterType.Property: 
						return (DynamicPropertyValue != null) ? DynamicPropertyValue.GetValue( obj ): null;
        default:
						throw new Exception( "Unrecognized dynamic parameter type is set in configuration!" );
			}
		}

		/// <summary>
		/// The as cast turns null or any other type into null, which the typed Equals treats as
		/// unequal.
		/// </summary>
		public override bool Equals( object obj ) =>
			Equals( obj as StoredProcedureParameter );

		/// <summary>
		/// Nullable fields compare with lifted ==, so two nulls are equal and null against a value
		/// is not; ObjectValue uses the default comparer, which handles nulls the same way.
		/// </summary>
		public bool Equals( StoredProcedureParameter other )
		{
			return (other != null) &&
				   Name == other.Name &&
				   Mode == other.Mode &&
				   Type == other.Type &&
				   DynamicValue == other.DynamicValue &&
				   StringValue == other.StringValue &&
				   BooleanValue == other.BooleanValue &&
				   DateValue == other.DateValue &&
				   TimeValue == other.TimeValue &&
				   DateTimeValue == other.DateTimeValue &&
				   IntValue == other.IntValue &&
				   FloatValue == other.FloatValue &&
				   EqualityComparer<object>.Default.Equals( ObjectValue, other.ObjectValue );
		}

		/// <summary>
		/// Folds in the same fields as Equals, one multiply-and-add per field. The arithmetic wraps
		/// silently under the default unchecked context. A null nullable field contributes 0, so
		/// equal instances always hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			var hashCode = 1689086073;
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode( Name );
			hashCode = hashCode * -1521134295 + Mode.GetHashCode();
			hashCode = hashCode * -1521134295 + Type.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode( DynamicValue );
			hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode( StringValue );
			hashCode = hashCode * -1521134295 + BooleanValue.GetHashCode();
			hashCode = hashCode * -1521134295 + DateValue.GetHashCode();
			hashCode = hashCode * -1521134295 + TimeValue.GetHashCode();
			hashCode = hashCode * -1521134295 + DateTimeValue.GetHashCode();
			hashCode = hashCode * -1521134295 + IntValue.GetHashCode();
			hashCode = hashCode * -1521134295 + FloatValue.GetHashCode();
			hashCode = hashCode * -1521134295 + EqualityComparer<object>.Default.GetHashCode( ObjectValue );
			return hashCode;
		}

		/// <summary>
		/// The default comparer returns true when both sides are null and false when only one is;
		/// otherwise it calls the typed Equals.
		/// </summary>
		public static bool operator ==( StoredProcedureParameter left, StoredProcedureParameter right )
		{
			return EqualityComparer<StoredProcedureParameter>.Default.Equals( left, right );
		}

		/// <summary>
		/// Defined through == so the two operators can never disagree.
		/// </summary>
		public static bool operator !=( StoredProcedureParameter left, StoredProcedureParameter right )
		{
			return !(left == right);
		}
	}
}
