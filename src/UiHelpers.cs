using System.Windows.Forms;

/// <summary>
/// 此类用于ListView的复杂操作
/// </summary>
public class UiHelpers
{
    /// <summary>
    /// 检查指定的ListView 控件
    /// </summary>
    /// <param name="listView"></param>
    /// <returns></returns>
    public static bool IsListViewReady(ListView listView)
    {
        // Each method here casts the returned object, so a return of the wrong type throws
        // InvalidCastException.
        return (bool)new IlInterpreter().InvokeMethod(new object[] { listView }, 22328);
    }
    /// <summary>
    /// 检查指定的容纳ListView的容器 并附带标签信息对其显示结果进行描述
    /// </summary>
    /// <param name="control"></param>
    /// <param name="label"></param>
    /// <param name="text"></param>
    /// <returns></returns>
    public static bool CheckControlText(Control control, Label label, string text)
    {
        return (bool)new IlInterpreter().InvokeMethod(new object[] { control, label, text }, 22749);
    }
    /// <summary>
    /// 返回指定的ListView 控件中的内容
    /// </summary>
    /// <param name="listView"></param>
    /// <returns></returns>
    public static string ReadListKey(ListView listView)
    {
        // A null return passes through the cast as null.
        return (string)new IlInterpreter().InvokeMethod(new object[] { listView }, 23216);
    }
}
