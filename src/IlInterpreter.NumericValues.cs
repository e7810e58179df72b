/*
 * Implements the 64-bit integer, single and double value kinds of the interpreter's evaluation
 * stack. The static helpers take one or two StackItem operands, read them through the As*
 * conversions, and return the result in a new value object. The instance overrides convert the
 * stored field to other primitive types. Unsigned arithmetic reuses the same 64 bits read as ulong
 * and stores the result back as a long. The float helpers pass unsigned operands through Normalize
 * before reading them. Comparisons return an Int32Value holding one of the Comparison flags rather
 * than a bool.
 */
using System;

public partial class IlInterpreter
{
	private sealed partial class Int64Value : ItemHandle
	{
		/// <summary>
		/// Both operands are read through AsUInt64 or AsInt64, so they need not be Int64Value
		/// instances themselves.
		/// </summary>
		public static StackItem Subtract(StackItem left, StackItem right, bool checkOverflow, bool isUnsigned)
		{
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				// With checking on, a borrow throws OverflowException, so 1 - 2 throws. Without
				// it, the result wraps to ulong.MaxValue and is stored as the long -1.
				ulong difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
				return new Int64Value((long)difference);
			}
			long signedLeft = left.AsInt64();
			long signedRight = right.AsInt64();
			return new Int64Value(checkOverflow ? checked(signedLeft - signedRight) : signedLeft - signedRight);
		}

		/// <summary>
		/// In the signed path the remainder takes the dividend's sign, so -7 % 3 gives -1. A zero
		/// divisor throws DivideByZeroException in either path.
		/// </summary>
		public static StackItem Remainder(StackItem left, StackItem right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				// The quotient is computed on the unsigned reading and cast back to long without a
				// range check, so the bits are kept unchanged.
				return new Int64Value((long)(leftValue % rightValue));
			}
			long signedLeft = left.AsInt64();
			long signedRight = right.AsInt64();
			return new Int64Value(signedLeft % signedRight);
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}

		public override ushort AsUInt16()
		{
			return (ushort)int64Value;
		}

		/// <summary>
		/// Unsigned division treats a negative operand as a large value: -2 read as ulong is
		/// 2^64-2, so dividing it by 2 yields 2^63-1. A zero divisor throws DivideByZeroException.
		/// </summary>
		public static StackItem Divide(StackItem left, StackItem right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				return new Int64Value((long)(leftValue / rightValue));
			}
			long signedLeft = left.AsInt64();
			long signedRight = right.AsInt64();
			return new Int64Value(signedLeft / signedRight);
		}

		/// <summary>
		/// Only the low six bits of the amount are used, so a shift of 65 acts as a shift of 1 and
		/// a shift of 64 leaves the value unchanged.
		/// </summary>
		public static StackItem ShiftLeft(StackItem value, StackItem amount)
		{
			return new Int64Value(value.AsInt64() << (amount.AsInt32() & 63));
		}

		public override UIntPtr AsUIntPtr()
		{
			// On a 4-byte platform the cast to uint keeps only the low 32 bits and zero-extends
			// them. On other platforms the full 64 bits pass through.
			long value = UIntPtr.Size != 4 ? int64Value : (uint)int64Value;
			return new UIntPtr((ulong)value);
		}

		public static StackItem BitwiseAnd(StackItem left, StackItem right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Value(leftValue & rightValue);
		}

		public override IntPtr AsIntPtr()
		{
			// On a 4-byte platform the value is cut to int and sign-extended, so 0xFFFFFFFF
			// becomes -1 rather than 4294967295.
			long value = IntPtr.Size == 4 ? (int)int64Value : int64Value;
			return new IntPtr(value);
		}

		public override StackItem Copy()
		{
			return new Int64Value(int64Value);
		}

		/// <summary>
		/// Yields a UInt64Value with the same bits, so -1 becomes 18446744073709551615. The float
		/// helpers call this on unsigned operands so that the conversion is taken from the unsigned
		/// reading.
		/// </summary>
		public override StackItem Normalize()
		{
			return new UInt64Value((ulong)int64Value);
		}

		/// <summary>
		/// The equality test runs first, so the following &lt;= branch is reached only for strictly
		/// smaller values.
		/// </summary>
		public static StackItem Compare(StackItem left, StackItem right, bool isUnsigned)
		{
			int flags;
			// The same bits can order differently: -1 against 1 gives ComparisonGreater when
			// unsigned, because -1 reads as ulong.MaxValue, and ComparisonLess when signed.
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				if (leftValue == rightValue)
				{
					flags = ComparisonEqual;
				}
				else if (leftValue <= rightValue)
				{
					flags = ComparisonLess;
				}
				else
				{
					flags = ComparisonGreater;
				}
			}
			else
			{
				long signedLeft = left.AsInt64();
				long signedRight = right.AsInt64();
				if (signedLeft == signedRight)
				{
					flags = ComparisonEqual;
				}
				else if (signedLeft <= signedRight)
				{
					flags = ComparisonLess;
				}
				else
				{
					flags = ComparisonGreater;
				}
			}
			return new Int32Value(flags);
		}

		public static StackItem BitwiseXor(StackItem left, StackItem right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Value(leftValue ^ rightValue);
		}

		public override ulong AsUInt64()
		{
			return (ulong)int64Value;
		}

		public static StackItem BitwiseOr(StackItem left, StackItem right)
		{
			long leftValue = left.AsInt64();
			long rightValue = right.AsInt64();
			return new Int64Value(leftValue | rightValue);
		}

		public static StackItem Negate(StackItem value)
		{
			return new Int64Value(-value.AsInt64());
		}

		public static StackItem BitwiseNot(StackItem value)
		{
			return new Int64Value(~value.AsInt64());
		}

		public static StackItem Multiply(StackItem left, StackItem right, bool checkOverflow, bool isUnsigned)
		{
			if (isUnsigned)
			{
				ulong leftValue = left.AsUInt64();
				ulong rightValue = right.AsUInt64();
				ulong product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
				return new Int64Value((long)product);
			}
			long signedLeft = left.AsInt64();
			long signedRight = right.AsInt64();
			return new Int64Value(checkOverflow ? checked(signedLeft * signedRight) : signedLeft * signedRight);
		}

		public override char AsChar()
		{
			return (char)int64Value;
		}

		public override object GetRawValue()
		{
			return int64Value;
		}

		/// <summary>
		/// An unsigned shift fills with zeros and a signed shift copies the sign bit. For -8
		/// &gt;&gt; 1 the signed result is -4, while the unsigned result is 0x7FFFFFFFFFFFFFFC.
		/// </summary>
		public static StackItem ShiftRight(StackItem value, StackItem amount, bool isUnsigned)
		{
			if (isUnsigned)
			{
				return new Int64Value((long)(value.AsUInt64() >> (amount.AsInt32() & 63)));
			}
			return new Int64Value(value.AsInt64() >> (amount.AsInt32() & 63));
		}

		public override Type GetValueType()
		{
			return typeof(long);
		}

		/// <summary>
		/// Any nonzero value, negative ones included, counts as true.
		/// </summary>
		public override bool AsBoolean()
		{
			return int64Value != 0;
		}

		public override short AsInt16()
		{
			return (short)int64Value;
		}

		/// <summary>
		/// Convert.ToInt64 accepts any convertible boxed value, such as an int or a numeric string,
		/// rather than requiring a boxed long.
		/// </summary>
		public override void SetRawValue(object value)
		{
			int64Value = Convert.ToInt64(value);
		}

		public override byte AsByte()
		{
			return (byte)int64Value;
		}

		public override uint AsUInt32()
		{
			return (uint)int64Value;
		}

		public override long AsInt64()
		{
			return int64Value;
		}
	}

	private sealed partial class SingleValue : ItemHandle
	{
		/// <summary>
		/// Holds the 32-bit float that every conversion override on this class reads.
		/// </summary>
		private float singleValue;

		public override ushort AsUInt16()
		{
			return (ushort)singleValue;
		}

		public override ulong AsUInt64()
		{
			return (ulong)singleValue;
		}

		public override short AsInt16()
		{
			return (short)singleValue;
		}

		public override Type GetValueType()
		{
			return typeof(float);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)singleValue;
		}

		public static StackItem Negate(StackItem value)
		{
			return new SingleValue(-value.AsSingle());
		}

		/// <summary>
		/// Convert.ToBoolean yields true for any nonzero float.
		/// </summary>
		public override bool AsBoolean()
		{
			return Convert.ToBoolean(singleValue);
		}

		/// <summary>
		/// When isUnsigned is set, each operand is replaced by its Normalize result before AsSingle
		/// reads it.
		/// </summary>
		public static StackItem Add(StackItem left, StackItem right, bool checkOverflow, bool isUnsigned)
		{
			float leftValue = (isUnsigned ? left.Normalize() : left).AsSingle();
			float rightValue = (isUnsigned ? right.Normalize() : right).AsSingle();
			return new SingleValue(leftValue + rightValue);
		}

		public override long AsInt64()
		{
			return (long)singleValue;
		}

		public override object GetRawValue()
		{
			return singleValue;
		}

		/// <summary>
		/// Every conversion runs in a checked context, so an out-of-range or NaN value throws
		/// OverflowException rather than wrapping. A target type not listed in the switch throws
		/// ArgumentException.
		/// </summary>
		public override object ConvertTo(Type targetType, bool fromUnsigned)
		{
			if (targetType == typeof(IntPtr))
			{
				return new IntPtr(checked((long)singleValue));
			}
			if (targetType == typeof(UIntPtr))
			{
				return new UIntPtr(checked((ulong)singleValue));
			}
			switch (Type.GetTypeCode(targetType))
			{
			case TypeCode.SByte:
				// With fromUnsigned set, the value first goes through a checked uint conversion.
				// So -1f throws here, whereas the signed path returns -1. A value of 200f passes
				// the uint step but still fails the sbyte step.
				if (fromUnsigned)
				{
					return checked((sbyte)(uint)singleValue);
				}
				return checked((sbyte)singleValue);
			case TypeCode.Byte:
				return checked((byte)singleValue);
			case TypeCode.Int16:
				if (fromUnsigned)
				{
					return checked((short)(uint)singleValue);
				}
				return checked((short)singleValue);
			case TypeCode.UInt16:
				return checked((ushort)singleValue);
			case TypeCode.Int32:
				return checked((int)singleValue);
			case TypeCode.UInt32:
				return checked((uint)singleValue);
			case TypeCode.Int64:
				return checked((long)singleValue);
			case TypeCode.UInt64:
				return checked((ulong)singleValue);
			default:
				throw new ArgumentException();
			}
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		public override void SetRawValue(object value)
		{
			singleValue = Convert.ToSingle(value);
		}

		public override StackItem Copy()
		{
			return new SingleValue(singleValue);
		}

		public override byte AsByte()
		{
			return (byte)singleValue;
		}

		public static StackItem Multiply(StackItem left, StackItem right, bool checkOverflow, bool isUnsigned)
		{
			float leftValue = (isUnsigned ? left.Normalize() : left).AsSingle();
			float rightValue = (isUnsigned ? right.Normalize() : right).AsSingle();
			return new SingleValue(leftValue * rightValue);
		}

		/// <summary>
		/// A NaN operand makes both the equality and the greater-than tests false, so any
		/// comparison involving NaN produces ComparisonLess.
		/// </summary>
		public static StackItem CompareSingle(StackItem left, StackItem right, bool isUnsigned)
		{
			float leftValue = (isUnsigned ? left.Normalize() : left).AsSingle();
			float rightValue = (isUnsigned ? right.Normalize() : right).AsSingle();
			int flags;
			if (leftValue == rightValue)
			{
				flags = ComparisonEqual;
			}
			else if (leftValue > rightValue)
			{
				flags = ComparisonGreater;
			}
			else
			{
				flags = ComparisonLess;
			}
			return new Int32Value(flags);
		}

		public override float AsSingle()
		{
			return singleValue;
		}

		public override IntPtr AsIntPtr()
		{
			// On a 4-byte platform the float is truncated through int, so a value beyond the int
			// range does not keep its 64-bit magnitude.
			long value = IntPtr.Size != 4 ? (long)singleValue : (int)singleValue;
			return new IntPtr(value);
		}

		public static StackItem Divide(StackItem left, StackItem right, bool isUnsigned)
		{
			float leftValue = (isUnsigned ? left.Normalize() : left).AsSingle();
			float rightValue = (isUnsigned ? right.Normalize() : right).AsSingle();
			return new SingleValue(leftValue / rightValue);
		}

		public override UIntPtr AsUIntPtr()
		{
			ulong value = IntPtr.Size != 4 ? (ulong)singleValue : (uint)singleValue;
			return new UIntPtr(value);
		}

		public static StackItem Subtract(StackItem left, StackItem right, bool checkOverflow, bool isUnsigned)
		{
			float leftValue = (isUnsigned ? left.Normalize() : left).AsSingle();
			float rightValue = (isUnsigned ? right.Normalize() : right).AsSingle();
			return new SingleValue(leftValue - rightValue);
		}

		public override uint AsUInt32()
		{
			return (uint)singleValue;
		}

		public override double AsDouble()
		{
			return singleValue;
		}

		public override char AsChar()
		{
			// The value is converted through ushort first, so the fractional part is dropped
			// before the char is formed.
			return (char)(ushort)singleValue;
		}

		public override int AsInt32()
		{
			return (int)singleValue;
		}
	}

	private sealed partial class DoubleValue : ItemHandle
	{
		/// <summary>
		/// Holds the 64-bit double behind every conversion override on this class.
		/// </summary>
		private double doubleValue;

		public override uint AsUInt32()
		{
			return (uint)doubleValue;
		}

		/// <summary>
		/// Unsigned operands are normalized and then read with AsDouble, in the same way as the
		/// single-precision helpers.
		/// </summary>
		public static StackItem Add(StackItem left, StackItem right, bool checkOverflow, bool isUnsigned)
		{
			double leftValue = (isUnsigned ? left.Normalize() : left).AsDouble();
			double rightValue = (isUnsigned ? right.Normalize() : right).AsDouble();
			return new DoubleValue(leftValue + rightValue);
		}

		public override float AsSingle()
		{
			return (float)doubleValue;
		}

		public override long AsInt64()
		{
			return (long)doubleValue;
		}

		public static StackItem Negate(StackItem value)
		{
			return new DoubleValue(-value.AsDouble());
		}

		public override Type GetValueType()
		{
			return typeof(double);
		}

		public override void SetRawValue(object value)
		{
			// This is an unboxing cast, so only a boxed double is accepted. A boxed float or int
			// throws InvalidCastException, unlike the Convert-based setters of the other two
			// classes.
			doubleValue = (double)value;
		}

		public override double AsDouble()
		{
			return doubleValue;
		}
	}
}
