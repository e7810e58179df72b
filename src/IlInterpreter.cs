/*
 * Declares the interpreter's value slots. StackItem gives every slot a raw value, a copy, a CLR
 * type and typed readers that throw InvalidCastException unless a subclass overrides them.
 * ItemHandle marks slots that are their own arithmetic form, and the constructors of the concrete
 * slots store their arguments. InvokeMethod always throws NotSupportedException. The Compare
 * helpers report their result with one of three bit flags.
 */
using System;
using System.Reflection;

public partial class IlInterpreter
{
    /// <summary>
    /// Each Compare returns exactly one of these flags, never a combination.
    /// </summary>
    private const int ComparisonEqual = 1;
    /// <summary>
    /// The flags are distinct bits, so one mask can test several outcomes at once, e.g. 33 for
    /// less-or-equal.
    /// </summary>
    private const int ComparisonGreater = 4;
    private const int ComparisonLess = 32;

    /// <summary>
    /// Runs the method body kept at position with args. The bodies sit in an encoded resource
    /// that this build does not hold, and the project decodes none of them.
    /// </summary>
    public object InvokeMethod(object[] args, int position)
    {
        // No interpreter loop or resource reader is written for the encoded bodies.
        throw new NotSupportedException("The method body at " + position + " is kept in an encoded resource that this build does not hold.");
    }

    /// <summary>
    /// A slot of the interpreter. A reader that the value cannot be read through throws
    /// InvalidCastException.
    /// </summary>
    private abstract class StackItem
    {
        /// <summary>
        /// Returns the value as a boxed object; IsNullValue and SetFieldValue work through it.
        /// </summary>
        public abstract object GetRawValue();

        /// <summary>
        /// Replaces the value in place; Int32Value converts the argument with Convert.ToInt32.
        /// </summary>
        public abstract void SetRawValue(object value);

        /// <summary>
        /// Returns a new slot with the same value, independent of this one.
        /// </summary>
        public abstract StackItem Copy();

        public abstract Type GetValueType();

        /// <summary>
        /// The slot as it takes part in arithmetic.
        /// </summary>
        public abstract ItemHandle AsPrimitive();

        public virtual TypeCode GetTypeCode()
        {
            // Derived from GetValueType; for an enum type, Type.GetTypeCode gives the code of its
            // underlying type.
            return Type.GetTypeCode(GetValueType());
        }

        /// <summary>
        /// The unsigned view of the value; a value without a separate one is its own.
        /// </summary>
        public virtual StackItem Normalize()
        {
            // Returns the same instance, not a copy.
            return this;
        }

        public virtual bool IsNullValue()
        {
            // A boxed value type is never null, so an Int32Value always reports false.
            return GetRawValue() == null;
        }

        public virtual void SetFieldValue(FieldInfo field, object value)
        {
            // Writes through reflection onto the object GetRawValue returns; for a static field,
            // FieldInfo.SetValue ignores that target.
            field.SetValue(GetRawValue(), value);
        }

        public virtual object ConvertTo(Type type, bool fromUnsigned)
        {
            // The base rejects every conversion; Int32Value and Int64Value override it.
            throw new InvalidCastException();
        }

        /// <summary>
        /// Each typed reader below throws by default, so a slot answers only the readers its class
        /// overrides.
        /// </summary>
        public virtual bool AsBoolean()
        {
            throw new InvalidCastException();
        }

        public virtual char AsChar()
        {
            throw new InvalidCastException();
        }

        public virtual sbyte AsSByte()
        {
            throw new InvalidCastException();
        }

        public virtual byte AsByte()
        {
            throw new InvalidCastException();
        }

        public virtual short AsInt16()
        {
            throw new InvalidCastException();
        }

        public virtual ushort AsUInt16()
        {
            throw new InvalidCastException();
        }

        public virtual int AsInt32()
        {
            throw new InvalidCastException();
        }

        public virtual uint AsUInt32()
        {
            throw new InvalidCastException();
        }

        public virtual long AsInt64()
        {
            throw new InvalidCastException();
        }

        public virtual ulong AsUInt64()
        {
            throw new InvalidCastException();
        }

        public virtual float AsSingle()
        {
            throw new InvalidCastException();
        }

        public virtual double AsDouble()
        {
            throw new InvalidCastException();
        }

        public virtual IntPtr AsIntPtr()
        {
            throw new InvalidCastException();
        }

        public virtual UIntPtr AsUIntPtr()
        {
            throw new InvalidCastException();
        }

        public virtual unsafe void* AsPointer()
        {
            throw new InvalidCastException();
        }
    }

    /// <summary>
    /// A slot that already has its arithmetic form.
    /// </summary>
    private abstract class ItemHandle : StackItem
    {
        public override ItemHandle AsPrimitive()
        {
            // Returns itself, so AsPrimitive on an arithmetic slot costs no allocation.
            return this;
        }
    }

    private sealed partial class Int32Value
    {
        /// <summary>
        /// Overwritten by SetRawValue and read by every reader and helper.
        /// </summary>
        private int intValue;

        public override object GetRawValue()
        {
            // Boxes anew on each call, so two calls give two separate objects.
            return intValue;
        }
    }

    private sealed partial class Int64Value
    {
        public Int64Value(long value)
        {
            int64Value = value;
        }
    }

    private sealed partial class SingleValue
    {
        public SingleValue(float value)
        {
            singleValue = value;
        }
    }

    private sealed partial class DoubleValue
    {
        public DoubleValue(double value)
        {
            doubleValue = value;
        }
    }

    private sealed partial class Int16Value
    {
        public Int16Value(short value)
        {
            shortValue = value;
        }
    }

    private sealed partial class UInt16Value
    {
        public UInt16Value(ushort value)
        {
            ushortValue = value;
        }
    }

    private sealed partial class UInt32Value
    {
        public UInt32Value(uint value)
        {
            uintValue = value;
        }
    }

    private sealed partial class UInt64Value
    {
        public UInt64Value(ulong value)
        {
            ulongValue = value;
        }
    }

    private sealed partial class SByteValue
    {
        public SByteValue(sbyte value)
        {
            sbyteValue = value;
        }
    }

    private sealed partial class BoolValue
    {
        public BoolValue(bool value)
        {
            flag = value;
        }
    }

    private sealed partial class ObjectValue
    {
        public ObjectValue(object value)
        {
            reference = value;
        }
    }

    private sealed partial class ArrayValue
    {
        public ArrayValue(Array value)
        {
            arrayValue = value;
        }
    }

    private sealed partial class ArithmeticFactory
    {
        public ArithmeticFactory(object value, Type type)
        {
            boxedObject = value;
            innerType = type;
            // inner is computed from the argument once, at construction.
            inner = PointerToValue(value);
        }
    }

    private sealed partial class ReferenceValue
    {
        public ReferenceValue(StackItem value)
        {
            wrappedValue = value;
        }
    }

    private sealed partial class PairValue
    {
        /// <summary>
        /// The first parameter is second, so callers must pass the two items in that order.
        /// </summary>
        public PairValue(StackItem second, StackItem first)
        {
            this.second = second;
            this.first = first;
        }
    }

    private sealed partial class ArrayElementAccessor
    {
        public ArrayElementAccessor(Array array, int index)
        {
            this.array = array;
            // Stores the index as given; no bounds check happens here.
            this.index = index;
        }
    }

    private sealed partial class MethodBaseAccessor
    {
        public MethodBaseAccessor(MethodBase method)
        {
            this.method = method;
        }
    }

    private sealed partial class IntPtrAccessor
    {
        public IntPtrAccessor(IntPtr value)
        {
            pointer = value;
            // inner is built from the pointer once, at construction.
            inner = CreateAccessor(value);
        }
    }

    private sealed partial class UIntPtrAccessor
    {
        public UIntPtrAccessor(UIntPtr value)
        {
            address = value;
            inner = CreateAccessor(value);
        }
    }

    private sealed partial class EnumAccessor
    {
        public EnumAccessor(Enum value)
        {
            enumValue = value;
            inner = CreateAccessor(value);
        }
    }

    private sealed partial class PointerAccessor
    {
        public PointerAccessor(IntPtr address, Type valueType)
        {
            this.address = address;
            // Stores the address and the type together; nothing is read at construction.
            this.valueType = valueType;
        }
    }

    private sealed partial class Branch
    {
        /// <summary>
        /// level is a byte, so it ranges over 0..255.
        /// </summary>
        public Branch(byte level, int row, int column)
        {
            this.level = level;
            this.row = row;
            this.column = column;
        }
    }
}
