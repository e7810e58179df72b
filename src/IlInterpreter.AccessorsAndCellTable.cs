/*
 * Gives the interpreter's stack items ways to reach values that live elsewhere: a field, an array
 * element, raw unmanaged memory, a method, an enum or a native-sized integer. Each accessor
 * reports the type of value it stands for through GetValueType, returns or stores the boxed value
 * through GetRawValue and SetRawValue, and answers the numeric As* queries. The pointer-sized and
 * enum wrappers keep their real value plus an inner Int32Value or Int64Value, and they pass most
 * numeric queries to that inner item. A small table at the end collects Branch records, each
 * holding a level, row and column, in the order they are added.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class IlInterpreter {
    private sealed partial class FieldValue : Accessor {
        /// <summary>
        /// Reports the field's declared type, not the runtime type of whatever value the field
        /// holds.
        /// </summary>
        public override Type GetValueType() {
            return field.FieldType;
        }

        /// <summary>
        /// Stores the field together with the stack item given as inner, so later reads and writes
        /// can reach the field through that item.
        /// </summary>
        public FieldValue(FieldInfo field, StackItem inner) {
            this.field = field;
            this.inner = inner;
        }
    }

    private sealed partial class ArrayElementAccessor : Accessor {
        /// <summary>
        /// Copy passes this index and array to a new accessor, so every copy reads and writes the
        /// same slot.
        /// </summary>
        private int index;
        private Array array;

        /// <summary>
        /// Narrows the boxed value to the array's integral element type before storing it, because
        /// the stack holds small integers as wider values. For example, a boxed int 200 stored into
        /// a byte[] becomes byte 200, while 300 makes Convert.ToByte throw OverflowException.
        /// Element types not listed here, such as bool, float, double or reference types, are
        /// passed to Array.SetValue unchanged.
        /// </summary>
        public override void SetRawValue(object value) {
            switch (Type.GetTypeCode(array.GetType().GetElementType())) {
                case TypeCode.Char:
                    value = Convert.ToChar(value);
                    break;
                case TypeCode.SByte:
                    value = Convert.ToSByte(value);
                    break;
                case TypeCode.Byte:
                    value = Convert.ToByte(value);
                    break;
                case TypeCode.Int16:
                    value = Convert.ToInt16(value);
                    break;
                case TypeCode.UInt16:
                    value = Convert.ToUInt16(value);
                    break;
                case TypeCode.Int32:
                    value = Convert.ToInt32(value);
                    break;
                case TypeCode.UInt32:
                    value = Convert.ToUInt32(value);
                    break;
                case TypeCode.Int64:
                    value = Convert.ToInt64(value);
                    break;
                case TypeCode.UInt64:
                    value = Convert.ToUInt64(value);
                    break;
            }
            // Array.SetValue also checks the index, so an index outside the array throws here
            // rather than in the switch.
            array.SetValue(value, index);
        }

        public override Type GetValueType() {
            return array.GetType().GetElementType();
        }

        /// <summary>
        /// Makes a new accessor for the same array and index rather than copying the element, so
        /// writes through either one change the same slot.
        /// </summary>
        public override StackItem Copy() {
            return new ArrayElementAccessor(array, index);
        }

        /// <summary>
        /// For a struct element, Array.GetValue returns a boxed copy, so changes to that result
        /// don't reach the array unless they are written back.
        /// </summary>
        public override object GetRawValue() {
            return array.GetValue(index);
        }

        /// <summary>
        /// Sets a field on the element in place. For a reference-type element, FieldInfo.SetValue
        /// changes the shared object directly. For a struct element, it changes only the boxed copy
        /// returned by GetRawValue, so that box is stored back into the slot. Without the
        /// write-back, the change to the struct would be lost.
        /// </summary>
        public override void SetFieldValue(FieldInfo fieldInfo, object value) {
            object target = GetRawValue();
            fieldInfo.SetValue(target, value);
            if (target is ValueType) {
                SetRawValue(target);
            }
        }
    }

    private sealed partial class MethodBaseAccessor : ItemHandle {
        /// <summary>
        /// May be null, because SetRawValue accepts null through the cast; AsBoolean reports false
        /// in that case.
        /// </summary>
        private MethodBase method;

        public override Type GetValueType() {
            return typeof(MethodBase);
        }

        public override StackItem Copy() {
            return new MethodBaseAccessor(method);
        }

        public override bool AsBoolean() {
            return method != null;
        }

        public override object GetRawValue() {
            return method;
        }

        /// <summary>
        /// Gives the native entry point of the method's code; calling this while method is null
        /// throws NullReferenceException.
        /// </summary>
        public override IntPtr AsIntPtr() {
            return method.MethodHandle.GetFunctionPointer();
        }

        /// <summary>
        /// Throws InvalidCastException for any non-null value that is not a MethodBase.
        /// </summary>
        public override void SetRawValue(object value) {
            method = (MethodBase)value;
        }
    }

    private sealed partial class IntPtrAccessor : ItemHandle {
        /// <summary>
        /// The pointer's numeric value as an Int32Value or Int64Value, matching the process's
        /// pointer width; numeric queries read from it.
        /// </summary>
        private StackItem inner;
        private IntPtr pointer;

        /// <summary>
        /// Changes pointer and inner together, so the raw pointer and the numeric view always
        /// describe the same value.
        /// </summary>
        public override void SetRawValue(object value) {
            pointer = (IntPtr)value;
            inner = CreateAccessor(pointer);
        }

        public override long AsInt64() {
            return inner.AsInt64();
        }

        public override Type GetValueType() {
            return typeof(IntPtr);
        }

        /// <summary>
        /// Returns the stored pointer directly rather than going through inner.
        /// </summary>
        public override unsafe void* AsPointer() {
            return pointer.ToPointer();
        }

        public override byte AsByte() {
            return inner.AsByte();
        }

        public override sbyte AsSByte() {
            return inner.AsSByte();
        }

        public override float AsSingle() {
            return inner.AsSingle();
        }

        public override double AsDouble() {
            return inner.AsDouble();
        }

        public override int AsInt32() {
            return inner.AsInt32();
        }

        /// <summary>
        /// True for any non-zero address, so truthiness tests don't depend on the pointer width.
        /// </summary>
        public override bool AsBoolean() {
            return pointer != IntPtr.Zero;
        }

        public override ushort AsUInt16() {
            return inner.AsUInt16();
        }

        public override UIntPtr AsUIntPtr() {
            return inner.AsUIntPtr();
        }

        public override StackItem Copy() {
            return new IntPtrAccessor(pointer);
        }

        public override TypeCode GetTypeCode() {
            return inner.GetTypeCode();
        }

        public override ulong AsUInt64() {
            return inner.AsUInt64();
        }

        /// <summary>
        /// Picks the inner item's width from IntPtr.Size. A 32-bit process gets an Int32Value, so
        /// numeric queries on it follow 32-bit rules; a 64-bit process gets an Int64Value.
        /// </summary>
        private static StackItem CreateAccessor(IntPtr value) {
            if (IntPtr.Size == 4) {
                return new Int32Value(value.ToInt32());
            }
            return new Int64Value(value.ToInt64());
        }

        public override object GetRawValue() {
            return pointer;
        }

        public override short AsInt16() {
            return inner.AsInt16();
        }

        /// <summary>
        /// Conversions to other types use the inner number, so they behave like conversions of an
        /// int or long of the same width.
        /// </summary>
        public override object ConvertTo(Type type, bool fromUnsigned) {
            return inner.ConvertTo(type, fromUnsigned);
        }

        public override IntPtr AsIntPtr() {
            return pointer;
        }

        public override uint AsUInt32() {
            return inner.AsUInt32();
        }
    }

    private sealed partial class UIntPtrAccessor : ItemHandle {
        /// <summary>
        /// A signed view of the same bits as address, sized to the pointer width.
        /// </summary>
        private StackItem inner;
        private UIntPtr address;

        public override int AsInt32() {
            return inner.AsInt32();
        }

        public override unsafe void* AsPointer() {
            return address.ToPointer();
        }

        public override Type GetValueType() {
            return typeof(UIntPtr);
        }

        /// <summary>
        /// As with the signed pointer accessor, the address and its numeric view are always set
        /// together.
        /// </summary>
        public override void SetRawValue(object value) {
            address = (UIntPtr)value;
            inner = CreateAccessor(address);
        }

        public override bool AsBoolean() {
            return address != UIntPtr.Zero;
        }

        public override double AsDouble() {
            return inner.AsDouble();
        }

        public override object ConvertTo(Type type, bool fromUnsigned) {
            return inner.ConvertTo(type, fromUnsigned);
        }

        public override UIntPtr AsUIntPtr() {
            return address;
        }

        public override short AsInt16() {
            return inner.AsInt16();
        }

        /// <summary>
        /// Unlike AsUIntPtr, this goes through the signed inner item, so a high address comes back
        /// as a negative IntPtr value.
        /// </summary>
        public override IntPtr AsIntPtr() {
            return inner.AsIntPtr();
        }

        public override TypeCode GetTypeCode() {
            return inner.GetTypeCode();
        }

        public override uint AsUInt32() {
            return inner.AsUInt32();
        }

        public override StackItem Copy() {
            return new UIntPtrAccessor(address);
        }

        public override byte AsByte() {
            return inner.AsByte();
        }

        public override float AsSingle() {
            return inner.AsSingle();
        }

        public override ushort AsUInt16() {
            return inner.AsUInt16();
        }

        public override ulong AsUInt64() {
            return inner.AsUInt64();
        }

        public override sbyte AsSByte() {
            return inner.AsSByte();
        }

        public override long AsInt64() {
            return inner.AsInt64();
        }

        /// <summary>
        /// Reinterprets the unsigned bits as signed of the same width. In the default unchecked
        /// context, 4294967295 on a 32-bit process becomes an Int32Value of -1; wider values behave
        /// the same way on 64-bit.
        /// </summary>
        private static StackItem CreateAccessor(UIntPtr value) {
            if (IntPtr.Size == 4) {
                return new Int32Value((int)value.ToUInt32());
            }
            return new Int64Value((long)value.ToUInt64());
        }

        public override object GetRawValue() {
            return address;
        }
    }

    private sealed partial class EnumAccessor : ItemHandle {
        /// <summary>
        /// The enum's underlying integer as an Int32Value or Int64Value; every numeric query and
        /// Normalize read it rather than the enum.
        /// </summary>
        private StackItem inner;
        private Enum enumValue;

        public override short AsInt16() {
            return inner.AsInt16();
        }

        public override uint AsUInt32() {
            return inner.AsUInt32();
        }

        public override StackItem Copy() {
            return new EnumAccessor(enumValue);
        }

        /// <summary>
        /// Picks the width from IntPtr.Size: a 32-bit process reads the value as a uint, otherwise
        /// as a ulong. Both go through inner, so a negative signed enum comes back as its
        /// two's-complement pattern.
        /// </summary>
        public override UIntPtr AsUIntPtr() {
            ulong value;
            if (IntPtr.Size != 4) {
                value = AsUInt64();
            } else {
                value = AsUInt32();
            }
            return new UIntPtr(value);
        }

        public override Type GetValueType() {
            return enumValue.GetType();
        }

        /// <summary>
        /// Rejects null with ArgumentException; a non-enum value throws InvalidCastException at the
        /// cast. Both checks run before any field changes, so a failed call leaves the old value
        /// and inner in place.
        /// </summary>
        public override void SetRawValue(object value) {
            if (value == null) {
                throw new ArgumentException();
            }
            enumValue = (Enum)value;
            inner = CreateAccessor(enumValue);
        }

        public override long AsInt64() {
            return inner.AsInt64();
        }

        /// <summary>
        /// Hands back the normalized inner number, so the result no longer carries the enum type.
        /// </summary>
        public override StackItem Normalize() {
            return inner.Normalize();
        }

        public override sbyte AsSByte() {
            return inner.AsSByte();
        }

        public override byte AsByte() {
            return inner.AsByte();
        }

        public override int AsInt32() {
            return inner.AsInt32();
        }

        public override object ConvertTo(Type type, bool fromUnsigned) {
            return inner.ConvertTo(type, fromUnsigned);
        }

        /// <summary>
        /// Enum.GetTypeCode gives the underlying integer type. Small unsigned types are widened as
        /// uint and then cast, so a uint-backed value of 4000000000 becomes a negative Int32Value
        /// in the default unchecked context. Signed types keep their sign, for example -1 stays -1.
        /// UInt64 keeps its bits in an Int64Value. Any other underlying type, such as char, throws
        /// InvalidOperationException.
        /// </summary>
        private static StackItem CreateAccessor(Enum value) {
            switch (value.GetTypeCode()) {
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                    return new Int32Value((int)Convert.ToUInt32(value));
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                    return new Int32Value(Convert.ToInt32(value));
                case TypeCode.UInt64:
                    return new Int64Value((long)Convert.ToUInt64(value));
                case TypeCode.Int64:
                    return new Int64Value(Convert.ToInt64(value));
                default:
                    throw new InvalidOperationException();
            }
        }

        public override float AsSingle() {
            return inner.AsSingle();
        }

        public override ulong AsUInt64() {
            return inner.AsUInt64();
        }

        public override TypeCode GetTypeCode() {
            return inner.GetTypeCode();
        }

        public override ushort AsUInt16() {
            return inner.AsUInt16();
        }

        public override double AsDouble() {
            return inner.AsDouble();
        }

        public override object GetRawValue() {
            return enumValue;
        }

        /// <summary>
        /// Sign-extends from the pointer width: on a 32-bit process an Int32 value of -1 gives
        /// IntPtr -1.
        /// </summary>
        public override IntPtr AsIntPtr() {
            long value;
            if (IntPtr.Size == 4) {
                value = AsInt32();
            } else {
                value = AsInt64();
            }
            return new IntPtr(value);
        }
    }

    private sealed partial class PointerAccessor : Accessor {
        /// <summary>
        /// The type stored at address; it decides whether whole-object marshalling is used in
        /// SetRawValue and GetRawValue.
        /// </summary>
        private Type valueType;
        private IntPtr address;

        /// <summary>
        /// Reads a pointer-sized value stored at address, not the address itself: 4 bytes when
        /// IntPtr.Size is 4, otherwise 8 bytes.
        /// </summary>
        public override IntPtr AsIntPtr() {
            long value;
            if (IntPtr.Size == 4) {
                value = Marshal.ReadInt32(address);
            } else {
                value = Marshal.ReadInt64(address);
            }
            return new IntPtr(value);
        }

        public override long AsInt64() {
            return Marshal.ReadInt64(address);
        }

        public override byte AsByte() {
            return Marshal.ReadByte(address);
        }

        /// <summary>
        /// Reads 8 raw bytes and reinterprets their bit pattern as a double; this is not a numeric
        /// conversion, so an integer 1 stored there does not read back as 1.0.
        /// </summary>
        public override double AsDouble() {
            long bits = Marshal.ReadInt64(address);
            return BitConverter.ToDouble(BitConverter.GetBytes(bits), 0);
        }

        /// <summary>
        /// Reinterprets 4 raw bytes as a float, the same way AsDouble reinterprets 8 bytes.
        /// </summary>
        public override float AsSingle() {
            int bits = Marshal.ReadInt32(address);
            return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
        }

        /// <summary>
        /// Null throws ArgumentException before any memory is touched. If valueType is a value
        /// type, the whole object is marshalled to address. Otherwise the width written is chosen
        /// by the value's runtime type, not by valueType.
        /// </summary>
        public override void SetRawValue(object value) {
            if (value == null) {
                throw new ArgumentException();
            }
            if (valueType.IsValueType) {
                Marshal.StructureToPtr(value, address, false);
                return;
            }
            // Each case writes exactly its own width. Unsigned values are cast to the signed type
            // of the same width so that their bits are kept; UInt16 65535 is written as short -1.
            // Char is written as 2 bytes. Float and double are written as their IEEE bit patterns.
            // Any other runtime type throws ArgumentException.
            switch (Type.GetTypeCode(value.GetType())) {
                case TypeCode.Char:
                    Marshal.WriteInt16(address, Convert.ToChar(value));
                    return;
                case TypeCode.SByte:
                    Marshal.WriteByte(address, (byte)Convert.ToSByte(value));
                    return;
                case TypeCode.Byte:
                    Marshal.WriteByte(address, Convert.ToByte(value));
                    return;
                case TypeCode.Int16:
                    Marshal.WriteInt16(address, Convert.ToInt16(value));
                    return;
                case TypeCode.UInt16:
                    Marshal.WriteInt16(address, (short)Convert.ToUInt16(value));
                    return;
                case TypeCode.Int32:
                    Marshal.WriteInt32(address, Convert.ToInt32(value));
                    return;
                case TypeCode.UInt32:
                    Marshal.WriteInt32(address, (int)Convert.ToUInt32(value));
                    return;
                case TypeCode.Int64:
                    Marshal.WriteInt64(address, Convert.ToInt64(value));
                    return;
                case TypeCode.UInt64:
                    Marshal.WriteInt64(address, (long)Convert.ToUInt64(value));
                    return;
                case TypeCode.Single:
                    Marshal.WriteInt32(address, BitConverter.ToInt32(BitConverter.GetBytes(Convert.ToSingle(value)), 0));
                    return;
                case TypeCode.Double:
                    Marshal.WriteInt64(address, BitConverter.ToInt64(BitConverter.GetBytes(Convert.ToDouble(value)), 0));
                    return;
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Reading as signed and then casting keeps the bits, so the bytes written as short -1 read
        /// back as 65535.
        /// </summary>
        public override ushort AsUInt16() {
            return (ushort)Marshal.ReadInt16(address);
        }

        public override int AsInt32() {
            return Marshal.ReadInt32(address);
        }

        public override short AsInt16() {
            return Marshal.ReadInt16(address);
        }

        public override uint AsUInt32() {
            return (uint)Marshal.ReadInt32(address);
        }

        public override ulong AsUInt64() {
            return (ulong)Marshal.ReadInt64(address);
        }

        /// <summary>
        /// Builds a managed copy of the struct found at address; for a reference-type valueType
        /// there is nothing to build, so it throws InvalidOperationException.
        /// </summary>
        public override object GetRawValue() {
            if (valueType.IsValueType) {
                return Marshal.PtrToStructure(address, valueType);
            }
            throw new InvalidOperationException();
        }

        public override char AsChar() {
            return (char)Marshal.ReadInt16(address);
        }

        public override sbyte AsSByte() {
            return (sbyte)Marshal.ReadByte(address);
        }

        /// <summary>
        /// The new accessor points at the same memory, so writes through either are seen by both.
        /// </summary>
        public override StackItem Copy() {
            return new PointerAccessor(address, valueType);
        }

        /// <summary>
        /// Empty tells callers that no primitive type code describes a raw memory location.
        /// </summary>
        public override TypeCode GetTypeCode() {
            return TypeCode.Empty;
        }

        /// <summary>
        /// On a 32-bit process the 4 bytes are zero-extended through the uint cast, so stored bits
        /// 0xFFFFFFFF give 4294967295 rather than a negative number.
        /// </summary>
        public override UIntPtr AsUIntPtr() {
            long value;
            if (IntPtr.Size != 4) {
                value = Marshal.ReadInt64(address);
            } else {
                value = (uint)Marshal.ReadInt32(address);
            }
            return new UIntPtr((ulong)value);
        }

        /// <summary>
        /// Reports System.Reflection.Pointer rather than valueType.
        /// </summary>
        public override Type GetValueType() {
            return typeof(Pointer);
        }
    }

    private sealed partial class Branch {
        /// <summary>
        /// Returned unchanged by GetRow; nothing in Branch checks its range.
        /// </summary>
        private int row;
        private int column;
        private byte level;

        public byte GetLevel() {
            return level;
        }

        public int GetRow() {
            return row;
        }

        public int GetColumn() {
            return column;
        }
    }

    private sealed partial class CellTable {
        private List<Branch> cells = new List<Branch>();
        private int count;
        private int key;

        /// <summary>
        /// Appends a new Branch each call, in call order, with no check for duplicate level, row
        /// and column triples.
        /// </summary>
        public void AddCell(byte level, int row, int column) {
            cells.Add(new Branch(level, row, column));
        }

        public int GetCount() {
            return count;
        }
    }
}
