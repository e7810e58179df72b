/*
 * Runs the list, delete and update actions against the server through ApiClient.SendRequestAsync,
 * using message boxes for confirmation and status. A caller's callback runs only after the server
 * answers "OK". The payload check and AddRecord go through IlInterpreter.InvokeMethod with a
 * numeric argument, so their behaviour is not visible here. The async void methods cannot be
 * awaited, so callers learn of success only through the callbacks.
 */
using System;
using System.Windows.Forms;

/// <summary>
/// 此类用于辅助其它一些数据处理和自定义功能
/// </summary>
public class WebKeyService
{
    /// <summary>
    /// 网络锁ID前缀
    /// </summary>
    public static string WebIdPrefix = "Wid:";
    /// <summary>
    /// 判断传入的字符串是否为有效的返回数据
    /// </summary>
    /// <param name="payload"></param>
    /// <returns></returns>
    public static bool IsValidPayload(string payload)
    {
        // The result is unboxed to bool, which throws if InvokeMethod returns anything that is not
        // a boolean.
        return (bool)new IlInterpreter().InvokeMethod(new object[] { payload }, 21480);
    }
    /// <summary>
    /// 删除记录数据
    /// </summary>
    /// <param name="id"></param>
    /// <param name="webId"></param>
    /// <param name="onDeleted"></param>
    /// <returns></returns>
    public static async void DeleteItemAsync(string id, string webId, Action onDeleted)
    {
        // Button2 makes "No" the default, so pressing Enter cancels. Any answer but Yes returns
        // before a request is sent.
        if (MessageBox.Show("确定要删除吗？", "警告", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
        {
            return;
        }
        // The id goes in as the raw query fragment, so it must carry its own "&name=" prefix.
        string result = await ApiClient.SendRequestAsync("?OP=del", id, webId);
        // Null means ApiClient has already reported an exception. An empty string from an invalid
        // ID falls through and also gets the error message below.
        if (result == null)
        {
            return;
        }
        if (!result.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            MessageBox.Show("在删除该值时，出现错误。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        MessageBox.Show("已删除成功", "成功", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        onDeleted();
    }
    /// <summary>
    /// 添加记录信息
    /// </summary>
    /// <param name="idPart"></param>
    /// <param name="keyPart"></param>
    /// <param name="clientPart"></param>
    /// <param name="webId"></param>
    /// <param name="onAdded"></param>
    public static void AddRecord(string idPart, string keyPart, string clientPart, string webId, Action onAdded)
    {
        new IlInterpreter().InvokeMethod(new object[] { idPart, keyPart, clientPart, webId, onAdded }, 23013);
    }
    /// <summary>
    /// 修改记录信息
    /// </summary>
    /// <param name="operation"></param>
    /// <param name="idPart"></param>
    /// <param name="keyPart"></param>
    /// <param name="clientPart"></param>
    /// <param name="webId"></param>
    /// <param name="onUpdated"></param>
    /// <returns></returns>
    public static async void UpdateRecordAsync(string operation, string idPart, string keyPart, string clientPart, string webId, Action onUpdated)
    {
        // The three parts are joined with no separators, so each must start with its own "&name=".
        string result = await ApiClient.SendRequestAsync(operation, idPart + keyPart + clientPart, webId);
        if (result == null)
        {
            return;
        }
        // "HAVES" is checked before "OK" so that this duplicate case gets its own message.
        if (result.Equals("HAVES", StringComparison.OrdinalIgnoreCase))
        {
            MessageBox.Show("要修改的ID及密钥与原有的记录都相同，无法再次添加，无法修改", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }
        if (!result.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            MessageBox.Show("在修改该值时，出现错误。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }
        MessageBox.Show("已修改成功", "成功", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        onUpdated();
    }
    /// <summary>
    /// 显示已有的指定网络ID的网络锁列表
    /// </summary>
    /// <param name="idBox"></param>
    /// <param name="clientBox"></param>
    /// <param name="resultList"></param>
    /// <param name="showDisabled"></param>
    /// <returns></returns>
    public static async void RefreshListAsync(TextBox idBox, TextBox clientBox, ListView resultList, bool showDisabled = true)
    {
        // An empty ID clears the list without contacting the server.
        if (idBox.Text.Length < 1)
        {
            resultList.Items.Clear();
            return;
        }

        // 判断输入的前缀是否相符
        if (!idBox.Text.StartsWith(WebIdPrefix, StringComparison.Ordinal))
        {
            // The red colour is not reset anywhere in this method.
            idBox.ForeColor = System.Drawing.Color.Red;
            MessageBox.Show("请输入由我们提供的有效的网络ID。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return;
        }

        // 通过httpget 访问查询接口，返回传入WebID 对应的网络锁信息
        string response = await ApiClient.SendRequestAsync("?OP=list", "&Client=" + clientBox.Text, idBox.Text);
        if (response == null)
        {
            return;
        }

        // An empty reply, which includes the invalid-ID case, clears the list.
        if (response.Length < 1)
        {
            resultList.Items.Clear();
            return;
        }

        if (!IsValidPayload(response))
        {
            return;
        }

        string[] fields = response.Split(';');
        // Column 0 holds the row number, so each record supplies Columns.Count - 1 fields. A reply
        // shorter than one record is rejected.
        if (fields.Length < resultList.Columns.Count - 1)
        {
            MessageBox.Show("不是有效的网页数据", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return;
        }

        int rowNumber = 0;
        resultList.Items.Clear();
        // With 5 columns the step is 4. The reply "a;b;c;d;e;f;g;h;" splits into 9 parts because
        // of the trailing ';'. Rows start at index 0 and 4, and index 8 fails 8 < 8, so the empty
        // last part is skipped.
        for (int index = 0; index < fields.Length - 1; index += resultList.Columns.Count - 1)
        {
            rowNumber++;
            ListViewItem item = new ListViewItem
            {
                Text = rowNumber.ToString()
            };
            for (int j = 0; j < resultList.Columns.Count - 1; j++)
            {
                // With 5 columns this is field j == 2, shown in the fourth column. "false" in any
                // case shows 已停用, and any other value shows 使用中 on a green row.
                if (showDisabled && j == resultList.Columns.Count - 3)
                {
                    if (fields[index + j].Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        item.SubItems.Add("已停用");
                    }
                    else
                    {
                        item.SubItems.Add("使用中");
                        item.BackColor = System.Drawing.Color.LightGreen;
                    }
                }
                else
                {
                    item.SubItems.Add(fields[index + j]);
                }
            }

            resultList.Items.Add(item);
        }
    }
}
