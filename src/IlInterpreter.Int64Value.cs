/*
 * Represents a 64-bit integer slot. It narrows or widens the stored long for the typed readers,
 * adds two operands read at 64 bits, and converts to a requested CLR type under the 32-bit slot's
 * overflow rules, widened to 64 bits. Add reads its operands through AsInt64 or AsUInt64 and wraps
 * the sum in a new Int64Value.
 */
using System;

public partial class IlInterpreter
{
    private sealed partial class Int64Value : ItemHandle
    {
        private long int64Value;

        public override int AsInt32()
        {
            // Keeps the low 32 bits, so 4294967297 reads as 1.
            return (int)int64Value;
        }

        public override sbyte AsSByte()
        {
            return (sbyte)int64Value;
        }

        public override double AsDouble()
        {
            return int64Value;
        }

        public override float AsSingle()
        {
            // A float holds 24 significant bits, so large values round: 16777217 reads as
            // 16777216.
            return int64Value;
        }

        /// <summary>
        /// Checked unsigned addition throws past ulong.MaxValue, and checked signed addition throws
        /// past long.MaxValue. The cast back to long keeps the bit pattern.
        /// </summary>
        public static StackItem Add(StackItem left, StackItem right, bool checkOverflow, bool unsigned)
        {
            long result;
            if (unsigned)
            {
                ulong leftValue = left.AsUInt64();
                ulong rightValue = right.AsUInt64();
                result = (long)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
            }
            else
            {
                long leftValue = left.AsInt64();
                long rightValue = right.AsInt64();
                result = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
            }
            return new Int64Value(result);
        }

        public override object ConvertTo(Type t, bool fromUnsigned)
        {
            if (t == typeof(IntPtr))
            {
                // A negative value with fromUnsigned throws inside checked. In a 32-bit process,
                // the IntPtr(long) constructor also throws OverflowException for values outside
                // the int range.
                return new IntPtr(fromUnsigned ? checked((long)(ulong)int64Value) : int64Value);
            }
            else if (t == typeof(UIntPtr))
            {
                return new UIntPtr(fromUnsigned ? (ulong)int64Value : checked((ulong)int64Value));
            }

            switch (Type.GetTypeCode(t))
            {
                case TypeCode.SByte: //The 8 bit numbers
                    return fromUnsigned ? checked((sbyte)(ulong)int64Value) : checked((sbyte)int64Value);
                case TypeCode.Byte:
                    return fromUnsigned ? checked((byte)(ulong)int64Value) : checked((byte)int64Value);
                case TypeCode.Int16: //The 16 bit numbers
                    return fromUnsigned ? checked((short)(ulong)int64Value) : checked((short)int64Value);
                case TypeCode.UInt16:
                    // From an unsigned source only 0..65535 pass.
                    return fromUnsigned ? checked((ushort)(uint)int64Value) : checked((ushort)int64Value);
                case TypeCode.Int32:
                    return fromUnsigned ? checked((int)(ulong)int64Value) : checked((int)int64Value);
                case TypeCode.UInt32:
                    return fromUnsigned ? checked((uint)(ulong)int64Value) : checked((uint)int64Value);
                case TypeCode.Int64: //The 64 bit numbers
                    return fromUnsigned ? checked((long)(ulong)int64Value) : int64Value;
                case TypeCode.UInt64:
                    return fromUnsigned ? (ulong)int64Value : checked((ulong)int64Value);
                case TypeCode.Double:
                    // With fromUnsigned, -1 reads as 18446744073709551615, which rounds in a
                    // double because a double holds 53 significant bits.
                    return fromUnsigned ? (double)(ulong)int64Value : (double)int64Value;
                default:
                    throw new ArgumentException();
            }
        }

        public override unsafe void* AsPointer()
        {
            // Goes through AsIntPtr, so it throws wherever that reader throws.
            return AsIntPtr().ToPointer();
        }
    }
}
