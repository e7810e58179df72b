/*
 * Builds the interpreter's private stack values by reflection and checks that ConvertTo returns
 * the requested target type and that a null pointer plus zero tests false through AsBoolean.
 */
using System;
using System.Reflection;
using Xunit;

// The interpreter's stack values are private, so the checked conversions and the pointer test
// are reached by reflection.
public class IlInterpreterTests
{
    static object Value(string type, params object[] args) =>
        Activator.CreateInstance(typeof(IlInterpreter).GetNestedType(type, BindingFlags.NonPublic),
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

    /// <summary>
    /// GetMethod with only a name finds public methods, so ConvertTo and AsBoolean must be public
    /// on the nested types.
    /// </summary>
    static object Call(object item, string method, params object[] args) =>
        item.GetType().GetMethod(method).Invoke(item, args);

    [Fact]
    public void CheckedConversionsKeepTheTargetTypeAndANullPointerTestsFalse()
    {
        Assert.Equal(5L, Call(Value("SingleValue", 5.5f), "ConvertTo", typeof(long), false));
        Assert.Equal(7UL, Call(Value("Int32Value", 7), "ConvertTo", typeof(ulong), false));
        // With the last argument true, -1 must become 4294967295, its 32 bits read as unsigned,
        // not ulong.MaxValue.
        Assert.Equal(4294967295UL, Call(Value("Int32Value", -1), "ConvertTo", typeof(ulong), true));

        Type factory = typeof(IlInterpreter).GetNestedType("ArithmeticFactory", BindingFlags.NonPublic);
        object nullPointer = factory.GetMethod("Add").Invoke(null,
            new[] { Value("ArithmeticFactory", null, typeof(byte*)), Value("Int32Value", 0), false, false });
        Assert.False((bool)Call(nullPointer, "AsBoolean"));
    }
}
