/*
 * Wraps each primitive or reference value on the interpreter's evaluation stack in a small class
 * that holds a single field and exposes it through typed accessors, a boxed raw value and, in most
 * classes, a Copy that builds a new holder with the same value. Most accessors are plain C# casts,
 * which truncate fractions or keep only the low bits, while DoubleValue.ConvertTo uses checked
 * casts that throw OverflowException. Byte, char, bool, 16-bit and 32-bit holders widen to
 * Int32Value through AsPrimitive, and UInt64Value widens to Int64Value. DoubleValue's static
 * arithmetic and comparison helpers read both operands as doubles, first passing them through
 * Normalize when the normalize flag is set.
 */
using System;

public partial class IlInterpreter
{
	private sealed partial class DoubleValue : ItemHandle
	{
		/// <summary>
		/// Normalize is applied to each operand only when normalize is true. The product follows
		/// IEEE rules and never throws: 1e308 * 10.0 gives positive infinity.
		/// </summary>
		public static StackItem Multiply (StackItem left, StackItem right, bool checkOverflow, bool normalize)
		{
			double leftVal = (normalize ? left.Normalize () : left).AsDouble ();
			double rightVal = (normalize ? right.Normalize () : right).AsDouble ();
			return new DoubleValue (leftVal * rightVal);
		}

		public override TypeCode GetTypeCode ()
		{
			return TypeCode.Double;
		}

		/// <summary>
		/// The cast width follows the process's pointer size, truncating toward zero, so 3.9
		/// becomes 3 and -3.9 becomes -3.
		/// </summary>
		public override IntPtr AsIntPtr ()
		{
			if (IntPtr.Size == 4)
				return new IntPtr ((int) doubleValue);
			return new IntPtr ((long) doubleValue);
		}

		public override ushort AsUInt16 ()
		{
			return (ushort) doubleValue;
		}

		public override sbyte AsSByte ()
		{
			return (sbyte) doubleValue;
		}

		/// <summary>
		/// Every integer target uses a checked cast, so the truncated value must fit the target or
		/// an OverflowException is thrown: 255.7 gives a byte of 255, while 300.0 throws.
		/// </summary>
		public override object ConvertTo (Type type, bool fromUnsigned)
		{
			if (type == typeof (IntPtr))
				return new IntPtr (checked ((long) doubleValue));
			if (type == typeof (UIntPtr))
				return new UIntPtr (checked ((ulong) doubleValue));

			switch (Type.GetTypeCode (type)) {
			case TypeCode.SByte:
				// With fromUnsigned the value must first fit a uint and then the target, both
				// checked: -1.0 throws here even though it would fit an sbyte.
				if (fromUnsigned)
					return checked ((sbyte) (uint) doubleValue);
				return checked ((sbyte) doubleValue);
			case TypeCode.Byte:
				return checked ((byte) doubleValue);
			case TypeCode.Int16:
				if (fromUnsigned)
					return checked ((short) (uint) doubleValue);
				return checked ((short) doubleValue);
			case TypeCode.UInt16:
				return checked ((ushort) doubleValue);
			case TypeCode.Int32:
				return checked ((int) doubleValue);
			case TypeCode.UInt32:
				return checked ((uint) doubleValue);
			case TypeCode.Int64:
				return checked ((long) doubleValue);
			case TypeCode.UInt64:
				return checked ((ulong) doubleValue);
			case TypeCode.Double:
				return doubleValue;
			// Any other target (Single, Decimal, Boolean, String and so on) throws
			// ArgumentException.
			default:
				throw new ArgumentException ();
			}
		}

		/// <summary>
		/// NaN fails both the equality and the greater-than test, so any comparison involving NaN,
		/// including NaN with NaN, yields ComparisonLess. The result is pushed as an Int32Value.
		/// </summary>
		public static StackItem Compare (StackItem left, StackItem right, bool normalize)
		{
			double leftVal = (normalize ? left.Normalize () : left).AsDouble ();
			double rightVal = (normalize ? right.Normalize () : right).AsDouble ();

			int result;
			if (leftVal == rightVal)
				result = ComparisonEqual;
			else if (leftVal > rightVal)
				result = ComparisonGreater;
			else
				result = ComparisonLess;

			return new Int32Value (result);
		}

		/// <summary>
		/// Same operand handling as Multiply: 5.5 - 7.0 gives a new DoubleValue of -1.5.
		/// </summary>
		public static StackItem Subtract (StackItem left, StackItem right, bool checkOverflow, bool normalize)
		{
			double leftVal = (normalize ? left.Normalize () : left).AsDouble ();
			double rightVal = (normalize ? right.Normalize () : right).AsDouble ();
			return new DoubleValue (leftVal - rightVal);
		}

		/// <summary>
		/// The cast goes through ushort, so 65.9 becomes 65 and then 'A'.
		/// </summary>
		public override char AsChar ()
		{
			return (char) (ushort) doubleValue;
		}

		public override StackItem Copy ()
		{
			return new DoubleValue (doubleValue);
		}

		public override ulong AsUInt64 ()
		{
			return (ulong) doubleValue;
		}

		/// <summary>
		/// Convert.ToBoolean(double) is false only for zero, including -0.0; NaN and infinities
		/// give true.
		/// </summary>
		public override bool AsBoolean ()
		{
			return Convert.ToBoolean (doubleValue);
		}

		public override byte AsByte ()
		{
			return (byte) doubleValue;
		}

		public override short AsInt16 ()
		{
			return (short) doubleValue;
		}

		/// <summary>
		/// In a 32-bit process the value is cut to a uint before being widened for the UIntPtr
		/// constructor.
		/// </summary>
		public override UIntPtr AsUIntPtr ()
		{
			ulong value;
			if (IntPtr.Size != 4)
				value = (ulong) doubleValue;
			else
				value = (uint) doubleValue;
			return new UIntPtr (value);
		}

		/// <summary>
		/// Division by zero does not throw: 1.0 / 0.0 gives positive infinity and 0.0 / 0.0 gives
		/// NaN.
		/// </summary>
		public static StackItem Divide (StackItem left, StackItem right, bool normalize)
		{
			double leftVal = (normalize ? left.Normalize () : left).AsDouble ();
			double rightVal = (normalize ? right.Normalize () : right).AsDouble ();
			return new DoubleValue (leftVal / rightVal);
		}

		/// <summary>
		/// Truncates toward zero, so -2.7 gives -2.
		/// </summary>
		public override int AsInt32 ()
		{
			return (int) doubleValue;
		}

		public override object GetRawValue ()
		{
			return doubleValue;
		}
	}

	/// <summary>
	/// Holds a string reference that may be null.
	/// </summary>
	private sealed class StringValue : ItemHandle
	{
		private string text;

		public override Type GetValueType ()
		{
			return typeof (string);
		}

		public override StackItem Copy ()
		{
			return new StringValue (text);
		}

		/// <summary>
		/// True for every non-null string, whatever its length, and false only for null.
		/// </summary>
		public override bool AsBoolean ()
		{
			return text != null;
		}

		public override object GetRawValue ()
		{
			return text;
		}

		/// <summary>
		/// Reports Object rather than String, so callers dispatching on the type code treat this
		/// value like a reference.
		/// </summary>
		public override TypeCode GetTypeCode ()
		{
			return TypeCode.Object;
		}

		/// <summary>
		/// Returns the held text directly, which can be null.
		/// </summary>
		public override string ToString ()
		{
			return text;
		}

		/// <summary>
		/// Non-null values of any type are converted with Convert.ToString, so an int 42 is stored
		/// as "42".
		/// </summary>
		public override void SetRawValue (object value)
		{
			if (value == null)
				text = null;
			else
				text = Convert.ToString (value);
		}

		public StringValue (string value)
		{
			text = value;
		}
	}

	private sealed partial class Int16Value : StackItem
	{
		private short shortValue;

		public override int AsInt32 ()
		{
			return shortValue;
		}

		public override sbyte AsSByte ()
		{
			// Keeps only the low 8 bits: 300 becomes 44.
			return (sbyte) shortValue;
		}

		public override Type GetValueType ()
		{
			return typeof (short);
		}

		public override object GetRawValue ()
		{
			return shortValue;
		}

		public override ushort AsUInt16 ()
		{
			// Reinterprets the bits, so -1 becomes 65535.
			return (ushort) shortValue;
		}

		public override byte AsByte ()
		{
			return (byte) shortValue;
		}

		/// <summary>
		/// Sign-extends into an Int32Value, so -5 stays -5.
		/// </summary>
		public override ItemHandle AsPrimitive ()
		{
			return new Int32Value (AsInt32 ());
		}

		public override short AsInt16 ()
		{
			return shortValue;
		}

		public override uint AsUInt32 ()
		{
			// Sign-extends before reinterpreting: -1 becomes 4294967295.
			return (uint) shortValue;
		}

		public override void SetRawValue (object value)
		{
			// Convert.ToInt16 throws OverflowException for out-of-range input such as 40000.
			shortValue = Convert.ToInt16 (value);
		}

		public override StackItem Copy ()
		{
			return new Int16Value (shortValue);
		}
	}

	private sealed partial class UInt16Value : StackItem
	{
		private ushort ushortValue;

		public override uint AsUInt32 ()
		{
			return ushortValue;
		}

		public override int AsInt32 ()
		{
			return ushortValue;
		}

		public override Type GetValueType ()
		{
			return typeof (ushort);
		}

		public override void SetRawValue (object value)
		{
			ushortValue = Convert.ToUInt16 (value);
		}

		public override StackItem Copy ()
		{
			return new UInt16Value (ushortValue);
		}

		public override byte AsByte ()
		{
			return (byte) ushortValue;
		}

		/// <summary>
		/// Zero-extends into an Int32Value, so 65535 stays 65535.
		/// </summary>
		public override ItemHandle AsPrimitive ()
		{
			return new Int32Value (AsInt32 ());
		}

		public override ushort AsUInt16 ()
		{
			return ushortValue;
		}

		public override sbyte AsSByte ()
		{
			return (sbyte) ushortValue;
		}

		/// <summary>
		/// Values above 32767 wrap: 40000 becomes -25536.
		/// </summary>
		public override short AsInt16 ()
		{
			return (short) ushortValue;
		}

		public override object GetRawValue ()
		{
			return ushortValue;
		}
	}

	private sealed partial class BoolValue : StackItem
	{
		private bool flag;

		/// <summary>
		/// True maps to 1 and false to 0, which AsPrimitive then wraps in an Int32Value.
		/// </summary>
		public override int AsInt32 ()
		{
			return flag ? 1 : 0;
		}

		public override StackItem Copy ()
		{
			return new BoolValue (flag);
		}

		public override void SetRawValue (object value)
		{
			flag = Convert.ToBoolean (value);
		}

		public override Type GetValueType ()
		{
			return typeof (bool);
		}

		public override ItemHandle AsPrimitive ()
		{
			return new Int32Value (AsInt32 ());
		}

		public override object GetRawValue ()
		{
			return flag;
		}
	}

	private sealed class CharValue : StackItem
	{
		private char character;

		public override ItemHandle AsPrimitive ()
		{
			return new Int32Value (AsInt32 ());
		}

		public override int AsInt32 ()
		{
			return character;
		}

		public override object GetRawValue ()
		{
			return character;
		}

		public override StackItem Copy ()
		{
			return new CharValue (character);
		}

		public override ushort AsUInt16 ()
		{
			return character;
		}

		public override short AsInt16 ()
		{
			return (short) character;
		}

		public override sbyte AsSByte ()
		{
			return (sbyte) character;
		}

		/// <summary>
		/// Convert.ToChar accepts in-range numbers as well as chars, so 65 is stored as 'A'.
		/// </summary>
		public override void SetRawValue (object value)
		{
			character = Convert.ToChar (value);
		}

		public override uint AsUInt32 ()
		{
			return character;
		}

		public override byte AsByte ()
		{
			return (byte) character;
		}

		public override Type GetValueType ()
		{
			return typeof (char);
		}

		public CharValue (char value)
		{
			character = value;
		}
	}

	private sealed class ByteValue : StackItem
	{
		private byte byteValue;

		public override uint AsUInt32 ()
		{
			return byteValue;
		}

		public override Type GetValueType ()
		{
			return typeof (byte);
		}

		public override void SetRawValue (object value)
		{
			byteValue = Convert.ToByte (value);
		}

		public override int AsInt32 ()
		{
			return byteValue;
		}

		public override ushort AsUInt16 ()
		{
			return byteValue;
		}

		/// <summary>
		/// Values above 127 wrap: 200 becomes -56.
		/// </summary>
		public override sbyte AsSByte ()
		{
			return (sbyte) byteValue;
		}

		public override byte AsByte ()
		{
			return byteValue;
		}

		public override ItemHandle AsPrimitive ()
		{
			return new Int32Value (AsInt32 ());
		}

		public override StackItem Copy ()
		{
			return new ByteValue (byteValue);
		}

		public override short AsInt16 ()
		{
			return byteValue;
		}

		public override object GetRawValue ()
		{
			return byteValue;
		}

		public ByteValue (byte value)
		{
			byteValue = value;
		}
	}

	private sealed partial class SByteValue : StackItem
	{
		private sbyte sbyteValue;

		/// <summary>
		/// Reinterprets the bits, so -1 becomes 255.
		/// </summary>
		public override byte AsByte ()
		{
			return (byte) sbyteValue;
		}

		public override object GetRawValue ()
		{
			return sbyteValue;
		}

		public override sbyte AsSByte ()
		{
			return sbyteValue;
		}

		/// <summary>
		/// Sign-extends before reinterpreting: -1 becomes 4294967295, and AsUInt16 likewise gives
		/// 65535.
		/// </summary>
		public override uint AsUInt32 ()
		{
			return (uint) sbyteValue;
		}

		public override Type GetValueType ()
		{
			return typeof (sbyte);
		}

		public override void SetRawValue (object value)
		{
			sbyteValue = Convert.ToSByte (value);
		}

		public override StackItem Copy ()
		{
			return new SByteValue (sbyteValue);
		}

		public override int AsInt32 ()
		{
			return sbyteValue;
		}

		public override ushort AsUInt16 ()
		{
			return (ushort) sbyteValue;
		}

		public override short AsInt16 ()
		{
			return sbyteValue;
		}

		public override ItemHandle AsPrimitive ()
		{
			return new Int32Value (AsInt32 ());
		}
	}

	private sealed partial class UInt32Value : StackItem
	{
		private uint uintValue;

		public override short AsInt16 ()
		{
			return (short) uintValue;
		}

		public override byte AsByte ()
		{
			return (byte) uintValue;
		}

		/// <summary>
		/// Reinterprets the bits: 4294967295 becomes -1.
		/// </summary>
		public override int AsInt32 ()
		{
			return (int) uintValue;
		}

		public override StackItem Copy ()
		{
			return new UInt32Value (uintValue);
		}

		public override sbyte AsSByte ()
		{
			return (sbyte) uintValue;
		}

		public override Type GetValueType ()
		{
			return typeof (uint);
		}

		public override void SetRawValue (object value)
		{
			uintValue = Convert.ToUInt32 (value);
		}

		/// <summary>
		/// Because AsInt32 reinterprets bits, values above int.MaxValue become negative
		/// Int32Values.
		/// </summary>
		public override ItemHandle AsPrimitive ()
		{
			return new Int32Value (AsInt32 ());
		}

		public override uint AsUInt32 ()
		{
			return uintValue;
		}

		public override object GetRawValue ()
		{
			return uintValue;
		}

		public override ushort AsUInt16 ()
		{
			return (ushort) uintValue;
		}
	}

	private sealed partial class UInt64Value : StackItem
	{
		private ulong ulongValue;

		public override ushort AsUInt16 ()
		{
			return (ushort) ulongValue;
		}

		public override Type GetValueType ()
		{
			return typeof (ulong);
		}

		public override object GetRawValue ()
		{
			return ulongValue;
		}

		public override ulong AsUInt64 ()
		{
			return ulongValue;
		}

		/// <summary>
		/// Keeps only the low 32 bits of the value.
		/// </summary>
		public override int AsInt32 ()
		{
			return (int) ulongValue;
		}

		public override sbyte AsSByte ()
		{
			return (sbyte) ulongValue;
		}

		public override short AsInt16 ()
		{
			return (short) ulongValue;
		}

		/// <summary>
		/// Reinterprets the bits: ulong.MaxValue becomes -1.
		/// </summary>
		public override long AsInt64 ()
		{
			return (long) ulongValue;
		}

		public override StackItem Copy ()
		{
			return new UInt64Value (ulongValue);
		}

		public override uint AsUInt32 ()
		{
			return (uint) ulongValue;
		}

		public override byte AsByte ()
		{
			return (byte) ulongValue;
		}

		public override void SetRawValue (object value)
		{
			ulongValue = Convert.ToUInt64 (value);
		}

		/// <summary>
		/// Widens to an Int64Value through AsInt64, so values above long.MaxValue become negative.
		/// </summary>
		public override ItemHandle AsPrimitive ()
		{
			return new Int64Value (AsInt64 ());
		}
	}

	private sealed partial class ObjectValue : ItemHandle
	{
		private object reference;

		/// <summary>
		/// The == on object compares references, so two operands are equal only when they hold the
		/// same object or are both null. Otherwise the result is ComparisonLess whenever the right
		/// operand is non-null, even for two distinct non-null objects, and ComparisonGreater only
		/// when the right is null and the left is not.
		/// </summary>
		public static StackItem CompareObjects (StackItem left, StackItem right)
		{
			object leftValue = left.GetRawValue ();
			object rightValue = right.GetRawValue ();

			int result;
			if (leftValue == rightValue)
				result = ComparisonEqual;
			else if (rightValue != null)
				result = ComparisonLess;
			else
				result = ComparisonGreater;

			return new Int32Value (result);
		}

		public override Type GetValueType ()
		{
			return typeof (object);
		}

		/// <summary>
		/// True for any non-null reference.
		/// </summary>
		public override bool AsBoolean ()
		{
			return reference != null;
		}

		public override StackItem Copy ()
		{
			return new ObjectValue (reference);
		}

		public override void SetRawValue (object value)
		{
			reference = value;
		}

		public override TypeCode GetTypeCode ()
		{
			return TypeCode.Object;
		}

		public override object GetRawValue ()
		{
			return reference;
		}
	}

	private sealed partial class ArithmeticFactory : ItemHandle
	{
		/// <summary>
		/// Accessors such as AsUInt64 and AsInt32 forward to this item.
		/// </summary>
		private StackItem inner;
		private Type innerType;
		private object boxedObject;

		public override ulong AsUInt64 ()
		{
			return inner.AsUInt64 ();
		}

		/// <summary>
		/// Reports a type code from the process's pointer size: UInt64 when IntPtr is 8 bytes and
		/// UInt32 when it is 4.
		/// </summary>
		public override TypeCode GetTypeCode ()
		{
			if (IntPtr.Size != 4)
				return TypeCode.UInt64;

			return TypeCode.UInt32;
		}

		public override int AsInt32 ()
		{
			return inner.AsInt32 ();
		}

		/// <summary>
		/// Returns the stored boxed object rather than the raw value of inner.
		/// </summary>
		public override object GetRawValue ()
		{
			return boxedObject;
		}
	}
}
