/*
 * Drives WebKeyService against a Server and against a failing address. Each test checks the
 * messages a call produces and what the call does to the list, the ID box and the refresh
 * callback. The List checks rely on the id;key;true;client; entry layout that NetLockServer
 * answers with.
 */
using System.Collections.Generic;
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
        // The base URL points at port 1. Neither case below expects the 无法获取网络数据 error, so both
        // are decided before any request. An empty ID clears the list without a message. The
        // lowercase "wid:" prefix is rejected with a red ID box, and the old row is kept.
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

    [Fact]
    public void UpdateRecordAnswersOkHavesAndFailure()
    {
        using (var server = new Server())
        {
            int calls = 0;
            var seen = Ui.Run(f => WebKeyService.UpdateRecordAsync("?OP=edit", "&ID=2", "&Key=NEWKEY", "&Client=上海客户", "Wid:1001", () => calls++), () => calls == 1);
            Assert.Equal(new[] { "成功|已修改成功" }, seen);
            Assert.Contains("2;NEWKEY;true;上海客户;", server.List("Wid:1001"));

            // Repeating the same edit meets NetLockServer's HAVES answer, and an unknown ID meets
            // NOTFOUND. calls > 1 is never expected, and the final count of 1 shows the callback
            // runs only after a successful edit.
            seen = Ui.Run(f => WebKeyService.UpdateRecordAsync("?OP=edit", "&ID=2", "&Key=NEWKEY", "&Client=上海客户", "Wid:1001", () => calls++), () => calls > 1, timeoutMs: 2000);
            Assert.Equal(new[] { "错误|要修改的ID及密钥与原有的记录都相同，无法再次添加，无法修改" }, seen);

            seen = Ui.Run(f => WebKeyService.UpdateRecordAsync("?OP=edit", "&ID=77", "&Key=K", "&Client=C", "Wid:1001", () => calls++), () => calls > 1, timeoutMs: 2000);
            Assert.Equal(new[] { "错误|在修改该值时，出现错误。" }, seen);
            Assert.Equal(1, calls);
        }
    }

    [Fact]
    public void DeleteItemAsksFirst()
    {
        using (var server = new Server())
        {
            int calls = 0;
            // Answering No to the confirmation must leave record 1 first and the callback
            // uncalled.
            var seen = Ui.Run(f => WebKeyService.DeleteItemAsync("&ID=1", "Wid:1001", () => calls++), Ui.After(1500), DialogResult.No);
            Assert.Equal(new[] { "警告|确定要删除吗？" }, seen);
            Assert.StartsWith("1;", server.List("Wid:1001"));
            Assert.Equal(0, calls);

            seen = Ui.Run(f => WebKeyService.DeleteItemAsync("&ID=1", "Wid:1001", () => calls++), () => calls == 1, DialogResult.Yes);
            Assert.Equal(new[] { "警告|确定要删除吗？", "成功|已删除成功" }, seen);
            Assert.StartsWith("2;", server.List("Wid:1001"));
        }
    }

    [Fact]
    public void RefreshListReportsAnUnknownWebIdAndAMissingServer()
    {
        var list = FilledList();
        List<string> seen;
        using (var server = new Server())
        {
            seen = Ui.Run(f => WebKeyService.RefreshListAsync(new TextBox { Text = "Wid:9999" }, new TextBox(), list), () => list.Items.Count == 0);
            Assert.Equal(new[] { "错误|不是有效的网络锁ID。" }, seen);
            Assert.Empty(list.Items);
        }

        list.Items.Add("old");
        // The server has been disposed, so the request fails. The message starts with the fixed
        // prefix and is followed by the reason, and the re-added old row stays.
        seen = Ui.Run(f => WebKeyService.RefreshListAsync(new TextBox { Text = "Wid:1001" }, new TextBox(), list), Ui.After(3000));
        Assert.Single(seen);
        Assert.StartsWith("错误|无法获取网络数据，错误原因是", seen[0]);
        Assert.Single(list.Items);
    }
}
