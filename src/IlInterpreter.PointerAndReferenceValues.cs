/*
 * Models the interpreter's stack values for unmanaged pointers, boxed structs, arrays, managed
 * references, volatile access, paired locations and field locations. Pointer values keep the boxed
 * System.Reflection.Pointer beside an integer twin that does all numeric conversions, and their
 * arithmetic rebuilds a new pointer of the same pointee type. The other handles mostly forward
 * reads and writes to a target item, so a write through a reference or field handle changes the
 * location the handle points at. The synchronized wrapper puts a full memory barrier after each
 * read and before each write.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public partial class IlInterpreter
{
    private sealed partial class ArithmeticFactory : ItemHandle
    {
        /// <summary>
        /// Whichever operand is a pointer chooses the width: 32-bit arithmetic when its type code
        /// is UInt32, otherwise 64-bit. If neither operand is a pointer, the cast throws
        /// InvalidCastException. The "&lt;=" test runs only after equality has been ruled out, so
        /// it means strictly less. For example, 0xFFFFFFF0 against 0x10 is greater when unsigned,
        /// but less when signed (-16 &lt; 16).
        /// </summary>
        public static StackItem Compare(StackItem left, StackItem right, bool unsigned)
        {
            ArithmeticFactory pointer = left as ArithmeticFactory ?? (ArithmeticFactory)right;
            int result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (unsigned)
                {
                    uint leftValue = left.AsUInt32();
                    uint rightValue = right.AsUInt32();
                    if (leftValue == rightValue)
                        result = ComparisonEqual;
                    else if (leftValue <= rightValue)
                        result = ComparisonLess;
                    else
                        result = ComparisonGreater;
                }
                else
                {
                    int leftValue = left.AsInt32();
                    int rightValue = right.AsInt32();
                    if (leftValue == rightValue)
                        result = ComparisonEqual;
                    else if (leftValue <= rightValue)
                        result = ComparisonLess;
                    else
                        result = ComparisonGreater;
                }
            }
            else
            {
                if (unsigned)
                {
                    ulong leftValue = left.AsUInt64();
                    ulong rightValue = right.AsUInt64();
                    if (leftValue == rightValue)
                        result = ComparisonEqual;
                    else if (leftValue <= rightValue)
                        result = ComparisonLess;
                    else
                        result = ComparisonGreater;
                }
                else
                {
                    long leftValue = left.AsInt64();
                    long rightValue = right.AsInt64();
                    if (leftValue == rightValue)
                        result = ComparisonEqual;
                    else if (leftValue <= rightValue)
                        result = ComparisonLess;
                    else
                        result = ComparisonGreater;
                }
            }
            return new Int32Value(result);
        }

        /// <summary>
        /// The numeric conversions below all read the integer twin built by PointerToValue, not the
        /// boxed Pointer.
        /// </summary>
        public override double AsDouble()
        {
            return inner.AsDouble();
        }

        public override uint AsUInt32()
        {
            return inner.AsUInt32();
        }

        public override sbyte AsSByte()
        {
            return inner.AsSByte();
        }

        public override short AsInt16()
        {
            return inner.AsInt16();
        }

        public override ushort AsUInt16()
        {
            return inner.AsUInt16();
        }

        /// <summary>
        /// Only this method reads the boxed Pointer directly, so it must stay in step with inner.
        /// </summary>
        public override unsafe void* AsPointer()
        {
            return Pointer.Unbox(boxedObject);
        }

        /// <summary>
        /// Both fields are replaced together, because AsPointer reads boxedObject while every
        /// numeric conversion reads inner.
        /// </summary>
        public override void SetRawValue(object value)
        {
            boxedObject = value;
            inner = PointerToValue(value);
        }

        public override long AsInt64()
        {
            return inner.AsInt64();
        }

        /// <summary>
        /// The same width rule as Compare applies. Unchecked 32-bit unsigned 0xFFFFFFFF + 1 wraps
        /// to 0, while the checked form throws OverflowException. The result takes the pointer
        /// operand's pointee type even when that operand is on the right, so int + pointer stays a
        /// pointer.
        /// </summary>
        public static unsafe StackItem Add(StackItem left, StackItem right, bool checkOverflow, bool unsigned)
        {
            ArithmeticFactory pointer = left as ArithmeticFactory ?? (ArithmeticFactory)right;
            IntPtr address;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int sum;
                if (unsigned)
                {
                    uint leftValue = left.AsUInt32();
                    uint rightValue = right.AsUInt32();
                    // The unsigned sum is reinterpreted as int so that one IntPtr constructor
                    // serves both signed and unsigned cases.
                    sum = (int)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
                }
                else
                {
                    int leftValue = left.AsInt32();
                    int rightValue = right.AsInt32();
                    sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                }
                address = new IntPtr(sum);
            }
            else
            {
                long sum;
                if (unsigned)
                {
                    ulong leftValue = left.AsUInt64();
                    ulong rightValue = right.AsUInt64();
                    sum = (long)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
                }
                else
                {
                    long leftValue = left.AsInt64();
                    long rightValue = right.AsInt64();
                    sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                }
                address = new IntPtr(sum);
            }
            // The new address is boxed again, so the result is a fresh item and neither operand
            // changes.
            object boxed = Pointer.Box(address.ToPointer(), pointer.GetValueType());
            return new ArithmeticFactory(boxed, pointer.GetValueType());
        }

        /// <summary>
        /// This mirrors Add, with the same width choice and overflow rules. Unchecked 32-bit
        /// unsigned 0 - 1 gives 0xFFFFFFFF, which the int cast turns into -1.
        /// </summary>
        public static unsafe StackItem Subtract(StackItem left, StackItem right, bool checkOverflow, bool unsigned)
        {
            ArithmeticFactory pointer = left as ArithmeticFactory ?? (ArithmeticFactory)right;
            IntPtr address;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int difference;
                if (unsigned)
                {
                    uint leftValue = left.AsUInt32();
                    uint rightValue = right.AsUInt32();
                    difference = (int)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
                }
                else
                {
                    int leftValue = left.AsInt32();
                    int rightValue = right.AsInt32();
                    difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
                }
                address = new IntPtr(difference);
            }
            else
            {
                long difference;
                if (unsigned)
                {
                    ulong leftValue = left.AsUInt64();
                    ulong rightValue = right.AsUInt64();
                    difference = (long)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
                }
                else
                {
                    long leftValue = left.AsInt64();
                    long rightValue = right.AsInt64();
                    difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
                }
                address = new IntPtr(difference);
            }
            object boxed = Pointer.Box(address.ToPointer(), pointer.GetValueType());
            return new ArithmeticFactory(boxed, pointer.GetValueType());
        }

        /// <summary>
        /// A null value stands for address zero. The width follows the process pointer size rather
        /// than the pointee type: a 32-bit process gets an Int32Value and a 64-bit process gets an
        /// Int64Value.
        /// </summary>
        private static unsafe StackItem PointerToValue(object value)
        {
            IntPtr address;
            if (value != null)
                address = new IntPtr(Pointer.Unbox(value));
            else
                address = IntPtr.Zero;
            if (IntPtr.Size == 4)
                return new Int32Value(address.ToInt32());
            return new Int64Value(address.ToInt64());
        }

        public override byte AsByte()
        {
            return inner.AsByte();
        }

        /// <summary>
        /// The copy is given the same boxed Pointer and pointee type, so it holds the same address.
        /// </summary>
        public override StackItem Copy()
        {
            return new ArithmeticFactory(boxedObject, innerType);
        }

        public override float AsSingle()
        {
            return inner.AsSingle();
        }

        public override bool AsBoolean()
        {
            // A zero address counts as false, whether or not a Pointer object holds it.
            return inner.AsBoolean();
        }

        public override nint AsIntPtr()
        {
            return inner.AsIntPtr();
        }

        public override nuint AsUIntPtr()
        {
            return inner.AsUIntPtr();
        }

        public override object ConvertTo(Type type, bool fromUnsigned)
        {
            return inner.ConvertTo(type, fromUnsigned);
        }

        public override Type GetValueType()
        {
            return innerType;
        }
    }

    /// <summary>
    /// Holds a boxed struct. A null value is allowed, but any reference-type object is rejected.
    /// </summary>
    private sealed class BoxedStructValue : ItemHandle
    {
        private object boxedValue;

        /// <summary>
        /// This reports the general ValueType, not the struct's own type. The actual type is only
        /// available from the raw value.
        /// </summary>
        public override Type GetValueType()
        {
            return typeof(ValueType);
        }

        public override object GetRawValue()
        {
            return boxedValue;
        }

        public override void SetRawValue(object value)
        {
            if (value != null && !(value is ValueType))
                throw new ArgumentException();
            boxedValue = value;
        }

        /// <summary>
        /// Builds a separate box so that changing fields through reflection on the copy cannot
        /// affect the original. Activator.CreateInstance always works here, because every value
        /// type has a default instance. Each instance field, public or not, is copied shallowly, so
        /// reference-typed fields still point at shared objects. A null value copies to null.
        /// </summary>
        public override StackItem Copy()
        {
            object copy = null;
            if (boxedValue != null)
            {
                Type type = boxedValue.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                copy = Activator.CreateInstance(type);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    field.SetValue(copy, field.GetValue(boxedValue));
                }
            }
            return new BoxedStructValue(copy);
        }

        public BoxedStructValue(object value)
        {
            if (value != null && !(value is ValueType))
                throw new ArgumentException();
            boxedValue = value;
        }
    }

    private sealed partial class ArrayValue : ItemHandle
    {
        private Array arrayValue;

        /// <summary>
        /// Arrays keep reference semantics: the copy wraps the same array instance, so element
        /// writes are seen through both.
        /// </summary>
        public override StackItem Copy()
        {
            return new ArrayValue(arrayValue);
        }

        public override object GetRawValue()
        {
            return arrayValue;
        }

        public override void SetRawValue(object value)
        {
            arrayValue = (Array)value;
        }

        public override bool AsBoolean()
        {
            return arrayValue != null;
        }

        public override Type GetValueType()
        {
            return typeof(Array);
        }
    }

    /// <summary>
    /// Handles that stand for a location rather than a value report themselves as null values
    /// through this base.
    /// </summary>
    private abstract class Accessor : ItemHandle
    {
        public override bool IsNullValue()
        {
            return true;
        }
    }

    private sealed partial class ReferenceValue : Accessor
    {
        private StackItem wrappedValue;

        /// <summary>
        /// The copy still wraps the same target item, so writes through either reference reach the
        /// same storage.
        /// </summary>
        public override StackItem Copy()
        {
            return new ReferenceValue(wrappedValue);
        }

        /// <summary>
        /// This is true whenever a target exists, whatever value that target holds.
        /// </summary>
        public override bool AsBoolean()
        {
            return wrappedValue != null;
        }

        public override void SetRawValue(object value)
        {
            wrappedValue.SetRawValue(value);
        }

        public override object GetRawValue()
        {
            return wrappedValue.GetRawValue();
        }

        public override Type GetValueType()
        {
            return wrappedValue.GetValueType();
        }

        public override void SetFieldValue(FieldInfo field, object value)
        {
            wrappedValue.SetFieldValue(field, value);
        }
    }

    /// <summary>
    /// Wraps an item for volatile-style access. Each read takes the value first and then issues a
    /// full barrier, and each write issues the barrier first, so later memory operations cannot
    /// move ahead of a read and earlier ones cannot move after a write.
    /// </summary>
    private sealed class SynchronizedValue : ItemHandle
    {
        private StackItem target;

        public override double AsDouble()
        {
            double value = target.AsDouble();
            Thread.MemoryBarrier();
            return value;
        }

        /// <summary>
        /// Copying would hand out the target without its barriers, so it always throws.
        /// </summary>
        public override StackItem Copy()
        {
            throw new InvalidOperationException();
        }

        public override bool IsNullValue()
        {
            return target.IsNullValue();
        }

        /// <summary>
        /// Returning itself instead of the target keeps later reads going through the barrier
        /// methods.
        /// </summary>
        public override ItemHandle AsPrimitive()
        {
            return this;
        }

        public override byte AsByte()
        {
            byte value = target.AsByte();
            Thread.MemoryBarrier();
            return value;
        }

        public override sbyte AsSByte()
        {
            sbyte value = target.AsSByte();
            Thread.MemoryBarrier();
            return value;
        }

        public override bool AsBoolean()
        {
            bool value = target.AsBoolean();
            Thread.MemoryBarrier();
            return value;
        }

        public override uint AsUInt32()
        {
            uint value = target.AsUInt32();
            Thread.MemoryBarrier();
            return value;
        }

        public override float AsSingle()
        {
            float value = target.AsSingle();
            Thread.MemoryBarrier();
            return value;
        }

        public override int AsInt32()
        {
            int value = target.AsInt32();
            Thread.MemoryBarrier();
            return value;
        }

        public override long AsInt64()
        {
            long value = target.AsInt64();
            Thread.MemoryBarrier();
            return value;
        }

        /// <summary>
        /// Type queries carry no barrier, because they describe the target and do not read its
        /// memory.
        /// </summary>
        public override Type GetValueType()
        {
            return target.GetValueType();
        }

        public override void SetFieldValue(FieldInfo field, object value)
        {
            Thread.MemoryBarrier();
            target.SetFieldValue(field, value);
        }

        public override TypeCode GetTypeCode()
        {
            return target.GetTypeCode();
        }

        public override object GetRawValue()
        {
            object value = target.GetRawValue();
            Thread.MemoryBarrier();
            return value;
        }

        public override ushort AsUInt16()
        {
            ushort value = target.AsUInt16();
            Thread.MemoryBarrier();
            return value;
        }

        public override ulong AsUInt64()
        {
            ulong value = target.AsUInt64();
            Thread.MemoryBarrier();
            return value;
        }

        public override void SetRawValue(object value)
        {
            Thread.MemoryBarrier();
            target.SetRawValue(value);
        }

        public override short AsInt16()
        {
            short value = target.AsInt16();
            Thread.MemoryBarrier();
            return value;
        }

        public SynchronizedValue(StackItem value)
        {
            target = value;
        }
    }

    private sealed partial class PairValue : Accessor
    {
        private StackItem first;
        private StackItem second;

        /// <summary>
        /// Reads and type queries use only the second item. The first is only a write mirror.
        /// </summary>
        public override Type GetValueType()
        {
            return second.GetValueType();
        }

        public override bool AsBoolean()
        {
            return second != null;
        }

        public override object GetRawValue()
        {
            return second.GetRawValue();
        }

        public override StackItem Copy()
        {
            return new PairValue(second, first);
        }

        /// <summary>
        /// The value is read back from the second item after writing, so the first item receives
        /// what the second actually stored, including any conversion made during the write.
        /// </summary>
        public override void SetRawValue(object value)
        {
            second.SetRawValue(value);
            first.SetRawValue(second.GetRawValue());
        }
    }

    private sealed partial class FieldValue : Accessor
    {
        private StackItem inner;
        private FieldInfo field;

        /// <summary>
        /// When the inner item is a pointer and the field belongs to a struct, the struct is
        /// marshalled from unmanaged memory at that address into a new boxed copy, and the field is
        /// read from that copy. Otherwise the field is read straight from the inner item's raw
        /// object.
        /// </summary>
        public override object GetRawValue()
        {
            object instance;
            if (inner.GetValueType().IsPointer && field.DeclaringType.IsValueType)
                instance = Marshal.PtrToStructure(inner.AsIntPtr(), field.DeclaringType);
            else
                instance = inner.GetRawValue();
            return field.GetValue(instance);
        }

        /// <summary>
        /// Writes go through the inner item's SetFieldValue rather than a detached copy, so the
        /// containing storage is the thing that changes.
        /// </summary>
        public override void SetRawValue(object value)
        {
            inner.SetFieldValue(field, value);
        }

        /// <summary>
        /// The copy refers to the same field and the same inner item, so both copies read and write
        /// one location.
        /// </summary>
        public override StackItem Copy()
        {
            return new FieldValue(field, inner);
        }
    }
}
