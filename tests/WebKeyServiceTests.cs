using System.Drawing;
using System.Windows.Forms;
using Xunit;

public class WebKeyServiceTests
{
    private static ListView FilledList()
    {
        var list = new ListView { View = View.Details };
        foreach (var name in new[] { "序号", "ID", "密钥", "状态", "客户" })
        {
            list.Columns.Add(name);
        }
        list.Items.Add("old");
        return list;
    }

    [Fact]
    public void RefreshListChecksTheWebIdBeforeAskingTheServer()
    {
        ApiClient.BaseUrl = "http://127.0.0.1:1/";
        var list = FilledList();
        var idBox = new TextBox();
        var seen = Ui.Run(f => WebKeyService.RefreshListAsync(idBox, new TextBox(), list), Ui.After(1000));
        Assert.Empty(seen);
        Assert.Empty(list.Items);

        list = FilledList();
        idBox.Text = "wid:1001";
        seen = Ui.Run(f => WebKeyService.RefreshListAsync(idBox, new TextBox(), list), Ui.After(1000));
        Assert.Equal(new[] { "错误|请输入由我们提供的有效的网络ID。" }, seen);
        Assert.Equal(Color.Red, idBox.ForeColor);
        Assert.Single(list.Items);
    }
}
