using System.Windows.Forms;

/// <summary>
/// 网络锁管理主窗口
/// </summary>
public class MainForm : Form
{
}
