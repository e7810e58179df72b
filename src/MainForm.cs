/*
 * Builds the network-lock window: boxes for the web ID and client, a five-column record list, an
 * ID box and a key combo box. Its buttons pass the box texts to WebKeyService as ready-made query
 * fragments such as "&ID=" + text, so the text goes into them as typed. Each service call gets
 * RefreshList as its callback, so a finished add, edit or delete reloads the list. OnLoad fills in
 * the web ID, ApiClient.BaseUrl and the key choices from settings when the form loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// 网络锁管理主窗口
/// </summary>
public class MainForm : Form
{
    /// <summary>
    /// The Name values let code find controls with Controls["webIdBox"] and the like, as
    /// MainFormTests does.
    /// </summary>
    private readonly TextBox webIdBox = new TextBox { Name = "webIdBox", Location = new Point(12, 12), Width = 200 };
    private readonly TextBox clientBox = new TextBox { Name = "clientBox", Location = new Point(220, 12), Width = 200 };
    private readonly ListView list = new ListView { Name = "list", Location = new Point(12, 44), Size = new Size(600, 260), View = View.Details, FullRowSelect = true };
    private readonly TextBox idBox = new TextBox { Name = "idBox", Location = new Point(12, 314), Width = 120 };
    private readonly ComboBox keyBox = new ComboBox { Name = "keyBox", Location = new Point(140, 314), Width = 200 };

    public MainForm()
    {
        Text = "网络锁管理";
        ClientSize = new Size(624, 390);
        foreach (string column in new[] { "序号", "ID", "密钥", "状态", "客户" })
        {
            list.Columns.Add(column, 110);
        }
        Controls.AddRange(new Control[] { webIdBox, clientBox, list, idBox, keyBox });
        AddButton("查询", 428, 10, RefreshList);
        AddButton("添加", 12, 346, () => WebKeyService.AddRecord("&ID=" + idBox.Text, "&Key=" + keyBox.Text, "&Client=" + clientBox.Text, webIdBox.Text, RefreshList));
        AddButton("修改", 100, 346, () => WebKeyService.UpdateRecordAsync("?OP=edit", "&ID=" + idBox.Text, "&Key=" + keyBox.Text, "&Client=" + clientBox.Text, webIdBox.Text, RefreshList));
        AddButton("删除", 188, 346, () => WebKeyService.DeleteItemAsync("&ID=" + idBox.Text, webIdBox.Text, RefreshList));
        AddButton("选择密钥", 348, 312, () =>
        {
            string key = SelectKeyDialog.SelectKey(this);
            // SelectKey gives an empty string when the dialog is cancelled, so the key already in
            // the box is kept.
            if (key.Length > 0)
            {
                keyBox.Text = key;
            }
        });
        list.SelectedIndexChanged += (s, e) =>
        {
            if (UiHelpers.IsListViewReady(list))
            {
                keyBox.Text = UiHelpers.ReadListKey(list);
            }
        };
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        webIdBox.Text = Settings2.LoadWebId();
        // A missing Url entry leaves BaseUrl as an empty string.
        ApiClient.BaseUrl = Settings2.IniStore.ReadString(Settings2.SectionName, "Url", "");
        keyBox.Items.AddRange(IniFile.GetKeyList().ToArray());
    }

    private void RefreshList()
    {
        WebKeyService.RefreshListAsync(webIdBox, clientBox, list);
    }

    private void AddButton(string text, int x, int y, Action onClick)
    {
        var button = new Button { Text = text, Location = new Point(x, y), Width = 80 };
        button.Click += (s, e) => onClick();
        Controls.Add(button);
    }
}
