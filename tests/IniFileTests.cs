/*
 * Checks IniFile against a temporary file and against the shipped key.ini beside the test
 * binaries, deleting or restoring whatever it changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

public class IniFileTests
{
    [Fact]
    public void ValuesRoundTripAndBoolsAndIntsReadStrictly()
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ini");
        try
        {
            var ini = new IniFile(path);
            ini.WriteString("config", "Name", "网络锁");
            ini.WriteInt("config", "Count", 42);
            ini.WriteBool("Flags", "On", true);
            ini.WriteBool("Flags", "Off", false);
            ini.WriteString("Flags", "Word", "true");
            // Section and key match regardless of case: "CONFIG"/"name" finds the value written
            // under "config"/"Name".
            Assert.Equal("网络锁", ini.ReadString("CONFIG", "name", "x"));
            Assert.Equal(42, ini.ReadInt("config", "Count", 0));
            Assert.True(ini.ReadBool("Flags", "On", "0"));
            Assert.False(ini.ReadBool("Flags", "Off", "1"));
            // A stored "true" reads as false, not as true or the default "1"; the default is used
            // only for a missing key.
            Assert.False(ini.ReadBool("Flags", "Word", "1"));
            Assert.Equal("dflt", ini.ReadString("config", "Missing", "dflt"));
            Assert.Throws<FormatException>(() => ini.ReadInt("config", "Name", 0));
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void KeyListReadsLastFirstUpToTheFirstGap()
    {
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "key.ini");
        string shipped = File.ReadAllText(path);
        try
        {
            File.WriteAllText(path, "[KeyList]\nKey0=a\nKey1=b\nKey2=c\nKey4=e\n");
            // Key0 to Key2 come back in reverse order, and the gap at Key3 stops the scan, so Key4
            // is never read.
            Assert.Equal(new List<string> { "c", "b", "a" }, IniFile.GetKeyList());
            File.Delete(path);
            Assert.Throws<FileNotFoundException>(() => IniFile.GetKeyList());
        }
        finally
        {
            File.WriteAllText(path, shipped);
        }
    }
}
