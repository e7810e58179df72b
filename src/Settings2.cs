using System.Windows.Forms;

/// <summary>
/// 此类用于加载工具的基本配置信息
/// </summary>
public class Settings2
{
    /// <summary>
    /// Setting ini 文件的基类，用于处理加载文件数据
    /// </summary>
    public static IniFile IniStore;

    /// <summary>
    /// 加载Web LockID 的配置节(可扩展)
    /// </summary>
    public const string WebIdKey = "WebID";

    /// <summary>
    /// 加载Web LockID 的配置节名称，如果不是默认的可以修改
    /// </summary>
    public const string SectionName = "config";

    /// <summary>
    /// 加载工具的配置信息，仅返回NetLockID，其它信息自动加载
    /// </summary>
    /// <returns>返回数据中的NetLockID部分的数据</returns>
    public static string LoadWebId()
    {
        // Every call replaces IniStore with a new instance for Setting.ini beside the executable.
        IniStore = new IniFile(Application.StartupPath + "\\Setting.ini");
        // A missing entry yields "".
        return IniStore.ReadString(SectionName, WebIdKey, "");
    }
}
