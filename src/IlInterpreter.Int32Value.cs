/*
 * Represents a 32-bit integer slot of the interpreter. It holds one int, reads it back at every
 * numeric width, converts it to a requested CLR type with overflow checks, and supplies static
 * arithmetic, shift, bitwise and comparison helpers. Each helper reads its operands through the
 * StackItem readers and wraps the result in a new Int32Value. An unsigned flag therefore only
 * changes how the operands are read, and the stored result is always the same 32 bits as an int.
 */
using System;

public partial class IlInterpreter
{
    private sealed partial class Int32Value : ItemHandle
    {
        public Int32Value(int value)
        {
            this.intValue = value;
        }

        /// <summary>
        /// With fromUnsigned the bits are read as a uint first. Where that cast sits inside
        /// checked(...), a negative value throws OverflowException instead of being reinterpreted,
        /// so -1 to Int16 throws.
        /// </summary>
        public override object ConvertTo(Type t, bool fromUnsigned)
        {
            if (t == typeof(IntPtr))
            {
                if (IntPtr.Size == 4)
                {
                    return new IntPtr(fromUnsigned ? checked((int)(uint)intValue) : intValue);
                }
                else
                {
                    // In a 64-bit process nothing overflows: fromUnsigned zero-extends -1 to
                    // 4294967295, and the signed path keeps -1.
                    return new IntPtr(fromUnsigned ? (long)(uint)intValue : intValue);
                }
            }
            else if (t == typeof(UIntPtr))
            {
                // The unsigned source reinterprets -1 as 4294967295; the signed source throws for
                // any negative value.
                return new UIntPtr(fromUnsigned ? (uint)intValue : checked((uint)intValue));
            }

            switch (Type.GetTypeCode(t))
            {
                case TypeCode.SByte: //The 8 bit numbers
                    // Narrow targets are range-checked: SByte accepts -128..127 from a signed
                    // source but only 0..127 from an unsigned one.
                    return fromUnsigned ? checked((sbyte)(uint)intValue) : checked((sbyte)intValue);
                case TypeCode.Byte:
                    return fromUnsigned ? checked((byte)(uint)intValue) : checked((byte)intValue);
                case TypeCode.Int16: //The 16 bit numbers
                    return fromUnsigned ? checked((short)(uint)intValue) : checked((short)intValue);
                case TypeCode.UInt16:
                    return fromUnsigned ? checked((ushort)(uint)intValue) : checked((ushort)intValue);
                case TypeCode.Int32:
                    // From an unsigned source only 0..int.MaxValue pass, since the bits must be
                    // non-negative both as a uint and as an int.
                    return fromUnsigned ? checked((int)(uint)intValue) : intValue;
                case TypeCode.UInt32:
                    return fromUnsigned ? (uint)intValue : checked((uint)intValue);
                case TypeCode.Int64: //The 64 bit numbers
                    // Widening cannot overflow; fromUnsigned picks zero-extension over
                    // sign-extension.
                    return fromUnsigned ? (long)(uint)intValue : (long)intValue;
                case TypeCode.UInt64:
                    return fromUnsigned ? (ulong)(uint)intValue : checked((ulong)intValue);
                case TypeCode.Double:
                    // Every 32-bit value, signed or unsigned, is exact in a double.
                    return fromUnsigned ? (double)(uint)intValue : (double)intValue;
                default:
                    // Any other type code, Single, Boolean and Char among them, throws
                    // ArgumentException.
                    throw new ArgumentException();
            }
        }

        public override int AsInt32()
        {
            return intValue;
        }

        public override double AsDouble()
        {
            return intValue;
        }

        public override long AsInt64()
        {
            return intValue;
        }

        public override sbyte AsSByte()
        {
            // Narrowing readers keep only the low bits with no range check: 300 reads as the sbyte
            // 44, and 200 as -56.
            return (sbyte)intValue;
        }

        public override byte AsByte()
        {
            return (byte)intValue;
        }

        public override short AsInt16()
        {
            return (short)intValue;
        }

        public override ushort AsUInt16()
        {
            return (ushort)intValue;
        }

        public override uint AsUInt32()
        {
            return (uint)intValue;
        }

        public override ulong AsUInt64()
        {
            // Zero-extends through uint, so -1 reads as 4294967295, not ulong.MaxValue.
            return (uint)intValue;
        }

        public override bool AsBoolean()
        {
            return intValue != 0;
        }

        public override void SetRawValue(object value)
        {
            // Convert.ToInt32 turns null into 0, rounds a double to the nearest integer with ties
            // to even (2.5 gives 2), and throws OverflowException outside the int range.
            intValue = Convert.ToInt32(value);
        }

        public override StackItem Copy()
        {
            // Returns a separate slot, so a later SetRawValue on one does not change the other.
            return new Int32Value(intValue);
        }

        public override Type GetValueType()
        {
            return typeof(int);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }

        /// <summary>
        /// Unsigned checked subtraction throws when the difference goes below zero, e.g. 1 - 2. The
        /// cast back to int lies outside checked, so a large unsigned result is kept as its int bit
        /// pattern.
        /// </summary>
        public static StackItem Subtract(StackItem left, StackItem right, bool checkOverflow, bool unsigned)
        {
            int result;
            if (unsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                result = (int)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                result = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException on both paths. The readings differ for
        /// negative bits: -1 % 10 is -1 signed, but 4294967295 % 10 is 5 unsigned.
        /// </summary>
        public static StackItem Remainder(StackItem left, StackItem right, bool unsigned)
        {
            if (unsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                return new Int32Value((int)(leftValue % rightValue));
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                return new Int32Value(leftValue % rightValue);
            }
        }

        /// <summary>
        /// Follows the same scheme as Subtract: checked unsigned addition throws past
        /// uint.MaxValue, and checked signed addition throws past int.MaxValue.
        /// </summary>
        public static StackItem Add(StackItem left, StackItem right, bool checkOverflow, bool unsigned)
        {
            int result;
            if (unsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                result = (int)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                result = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// The count is masked to 0..31, so 33 shifts by 1. The unsigned path shifts in zeros and
        /// the signed path copies the sign bit: -8 gives 2147483644 unsigned and -4 signed.
        /// </summary>
        public static StackItem ShiftRight(StackItem value, StackItem amount, bool unsigned)
        {
            if (unsigned)
            {
                return new Int32Value((int)(value.AsUInt32() >> (amount.AsInt32() & 31)));
            }
            else
            {
                return new Int32Value(value.AsInt32() >> (amount.AsInt32() & 31));
            }
        }

        /// <summary>
        /// A left shift gives the same bits under either reading, so there is no unsigned flag; 1
        /// &lt;&lt; 31 gives int.MinValue.
        /// </summary>
        public static StackItem ShiftLeft(StackItem value, StackItem amount)
        {
            return new Int32Value(value.AsInt32() << (amount.AsInt32() & 31));
        }

        public static StackItem BitwiseAnd(StackItem left, StackItem right)
        {
            return new Int32Value(left.AsInt32() & right.AsInt32());
        }

        public static StackItem BitwiseOr(StackItem left, StackItem right)
        {
            return new Int32Value(left.AsInt32() | right.AsInt32());
        }

        /// <summary>
        /// Checked unsigned multiplication throws past uint.MaxValue, e.g. 65536 * 65536; unchecked
        /// keeps the low 32 bits, here 0.
        /// </summary>
        public static StackItem Multiply(StackItem left, StackItem right, bool checkOverflow, bool unsigned)
        {
            int result;
            if (unsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                result = (int)(checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue);
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                result = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// Returns one flag wrapped in a new Int32Value. The reading can reverse the order: -1
        /// against 1 is ComparisonLess signed but ComparisonGreater unsigned.
        /// </summary>
        public static StackItem Compare(StackItem left, StackItem right, bool unsigned)
        {
            int result;
            if (unsigned)
            {
                uint leftValue = left.AsUInt32();
                uint rightValue = right.AsUInt32();
                if (leftValue == rightValue)
                {
                    result = ComparisonEqual;
                }
                else
                {
                    result = leftValue <= rightValue ? ComparisonLess : ComparisonGreater;
                }
            }
            else
            {
                int leftValue = left.AsInt32();
                int rightValue = right.AsInt32();
                if (leftValue == rightValue)
                {
                    result = ComparisonEqual;
                }
                else
                {
                    result = leftValue <= rightValue ? ComparisonLess : ComparisonGreater;
                }
            }
            return new Int32Value(result);
        }
    }
}
