/*
 * Opens a native key-selection dialog exported from Shell_PwdSM2.dll over the given owner control
 * and hands back the key text that the user chose. Of the five text buffers and two numbers that
 * the native call fills, only the second buffer is read.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;


/// <summary>
/// 此类用于访问60版注册器
/// </summary>
public class SelectKeyDialog
{
    /// <summary>
    /// 缓冲区长度
    /// </summary>
    public const int MaxBufferLength = 260;

    /// <summary>
    /// 这是60版注册器的接口函数
    /// </summary>
    /// <param name="ownerHandle"></param>
    /// <param name="value1"></param>
    /// <param name="value2"></param>
    /// <param name="buffer1"></param>
    /// <param name="keyBuffer"></param>
    /// <param name="buffer3"></param>
    /// <param name="buffer4"></param>
    /// <param name="buffer5"></param>
    /// <returns></returns>
    [DllImport("Shell_PwdSM2.dll", EntryPoint ="ShowSelectKey", CallingConvention = CallingConvention.StdCall)]
    public static extern int ShowSelectKey(System.IntPtr ownerHandle, ref uint value1, ref uint value2, StringBuilder buffer1, StringBuilder keyBuffer, StringBuilder buffer3, StringBuilder buffer4, StringBuilder buffer5);
    /// <summary>
    /// 访问60版本注册器
    /// </summary>
    /// <param name="owner"></param>
    /// <returns></returns>
    public static string SelectKey(Control owner)
    {
        // Each StringBuilder gets a capacity of MaxBufferLength (260), so the native side has room
        // to write up to that many characters into it. The two ref values start at zero and are
        // ignored after the call.
        uint value1 = 0u;
        uint value2 = 0u;
        StringBuilder buffer1 = new StringBuilder("", MaxBufferLength);
        StringBuilder keyBuffer = new StringBuilder("", MaxBufferLength);
        StringBuilder buffer3 = new StringBuilder("", MaxBufferLength);
        StringBuilder buffer4 = new StringBuilder("", MaxBufferLength);
        StringBuilder buffer5 = new StringBuilder("", MaxBufferLength);
        // owner.Handle ties the dialog to that window, so the owner control must already have a
        // handle.
        int result = ShowSelectKey(owner.Handle, ref value1, ref value2, buffer1, keyBuffer, buffer3, buffer4, buffer5);
        // Any result other than 1 gives "", so the caller cannot tell a cancelled dialog from a
        // failed one.
        if (result != 1)
        {
            return "";
        }
        return keyBuffer.ToString();
    }
}
