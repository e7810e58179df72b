using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;


/// <summary>
/// 此类用于读写ini配置文件
/// </summary>
public class IniFile
{
    /// <summary>
    /// 记录加载的文件名
    /// </summary>
    public string FilePath;

    /// <summary>
    /// 本类用于加载配置的kernel32核心函数部分
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <param name="filePath"></param>
    /// <returns></returns>
    [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
    private static extern long WritePrivateProfileString(string section, string key, string value, string filePath);

    /// <summary>
    /// 本类用于加载配置的kernel32核心函数部分
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    /// <param name="result"></param>
    /// <param name="size"></param>
    /// <param name="filePath"></param>
    /// <returns></returns>
    [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
    private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder result, int size, string filePath);

    /// <summary>
    /// 指定文件名实例化该类
    /// </summary>
    /// <param name="filePath"></param>
    public IniFile(string filePath)
    {
        FilePath = filePath;
    }

    /// <summary>
    /// 写入一个整数字段
    /// </summary>
    /// <param name="section">字段所在的配置节（如果没有将创建）</param>
    /// <param name="key">字段名（如果没有将创建）</param>
    /// <param name="value">字段值</param>
    public void WriteInt(string section, string key, int value)
    {
        WritePrivateProfileString(section, key, value.ToString(), FilePath);
    }

    /// <summary>
    /// 写入一个字都串字段
    /// </summary>
    /// <param name="section">字段所在的配置节（如果没有将创建）</param>
    /// <param name="key">字段名（如果没有将创建）</param>
    /// <param name="value">要写入的字符串</param>
    public void WriteString(string section, string key, string value)
    {
        WritePrivateProfileString(section, key, value, FilePath);
    }

    /// <summary>
    /// 保存一个逻辑字段
    /// </summary>
    /// <param name="section">字段所在的配置节（如果没有将创建）</param>
    /// <param name="key">字段名（如果没有将创建）</param>
    /// <param name="value">字段值(true 或false)</param>
    public void WriteBool(string section, string key, bool value)
    {
        // Stored as "1" or "0", the only forms ReadBool understands.
        string text = "0";
        if (value)
        {
            text = "1";
        }

        WritePrivateProfileString(section, key, text, FilePath);
    }

    /// <summary>
    /// 加载一个字符串给定名字的字段，没有则使用默认值
    /// </summary>
    /// <param name="section">字段所在的配置节</param>
    /// <param name="key">字段名</param>
    /// <param name="defaultValue">没有该字段时的默认值</param>
    /// <returns></returns>
    public string ReadString(string section, string key, string defaultValue)
    {
        StringBuilder result = new StringBuilder(500);
        // Values longer than 499 characters come back truncated, since the 500-character buffer
        // includes the terminator.
        GetPrivateProfileString(section, key, defaultValue, result, 500, FilePath);
        return result.ToString();
    }

    /// <summary>
    /// 加载一个逻辑字段(值1 或0)
    /// </summary>
    /// <param name="section">字段所在的配置节</param>
    /// <param name="key">字段名</param>
    /// <param name="defaultValue">没有该字段时的默认值</param>
    /// <returns></returns>
    public bool ReadBool(string section, string key, string defaultValue)
    {
        StringBuilder result = new StringBuilder(500);
        GetPrivateProfileString(section, key, defaultValue, result, 500, FilePath);
        // Only an exact "1" is true; "true" or "yes" read as false.
        if (result.ToString() == "1")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 加载一个整数字段，没有则使用默认值
    /// </summary>
    /// <param name="section">字段所在的配置节</param>
    /// <param name="key">字段名</param>
    /// <param name="defaultValue">没有该字段时的默认值</param>
    /// <returns></returns>
    public int ReadInt(string section, string key, int defaultValue)
    {
        // A non-numeric or empty value makes Convert.ToInt32 throw FormatException.
        return System.Convert.ToInt32(ReadString(section, key, defaultValue.ToString()));
    }

    /// <summary>
    /// 读取密钥列表
    /// </summary>
    /// <returns></returns>
    public static List<string> GetKeyList()
    {
        string filePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "key.ini");
        if (!File.Exists(filePath))
        {
            // A missing file throws rather than returning an empty list.
            throw new FileNotFoundException("未找到key.ini配置文件", filePath);
        }

        int lastIndex = -1;
        StringBuilder buffer = new StringBuilder(1024);
        // Counts the run of consecutive entries Key0, Key1 and so on, stopping at the first empty
        // or whitespace value. Keys after a gap are never read.
        while (true)
        {
            var next = lastIndex + 1;
            string keyName = string.Format("Key{0}", next);
            GetPrivateProfileString("KeyList", keyName, "", buffer, 1024, filePath);
            if (string.IsNullOrEmpty(buffer.ToString().Trim()))
            {
                break;
            }

            lastIndex = next;
            buffer.Clear();
        }

        // No usable Key0 means an empty list.
        if (lastIndex < 0)
        {
            return new List<string>();
        }

        List<string> keys = new List<string>();
        // Reads from the highest index down, so Key0=a, Key1=b, Key2=c returns [c, b, a]. Values
        // over 1023 characters are truncated.
        for (int i = lastIndex; i >= 0; i--)
        {
            string name = string.Format("Key{0}", i);
            buffer.Clear();
            GetPrivateProfileString("KeyList", name, "", buffer, 1024, filePath);
            string value = buffer.ToString().Trim();
            if (!string.IsNullOrEmpty(value))
            {
                keys.Add(value);
            }
        }

        return keys;
    }
}
