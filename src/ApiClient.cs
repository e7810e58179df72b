/*
 * Sends GET requests to the server at BaseUrl and returns the response body as text, showing
 * failures in message boxes instead of throwing. Callers tell the outcomes apart by the return
 * value: null after any exception, "" when the server answers "invailid", and otherwise the raw
 * body.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// 此类用于执行程序内部集成的网络访问和其它一些功能
/// </summary>
public class ApiClient
{
    /// <summary>
    /// 服务器域名或IP地址,可修改
    /// </summary>
    public static string BaseUrl;

    private static readonly HttpClient Http = new HttpClient();

    /// <summary>
    /// 调用服务端的WEB接口返回请求结果
    /// </summary>
    /// <param name="path">调用的参数，如?OP=list 代表查询，类似web协议，注意不要带输入、用&连接</param>
    /// <param name="query">调用可附带的参数，如&Client={Client} ，注意不要带输入、用&连接</param>
    /// <param name="webId">调用的WEB ID，整个工具都用一个固定的ID，可派生修改，</param>
    /// <returns></returns>
    public static async Task<string> SendRequestAsync(string path, string query, string webId)
    {
        try
        {
            // Plain concatenation with no encoding: path "?OP=list", query "&Client=x" and webId
            // "W" give BaseUrl + "?OP=list&Client=x&WID=W".
            string url = BaseUrl + path + query + "&WID=" + webId;
            HttpResponseMessage response = await Http.GetAsync(url);
            // A non-success status throws here and ends in the catch below, which returns null.
            response.EnsureSuccessStatusCode();
            string result = await response.Content.ReadAsStringAsync();
            if (result == "invailid")
            {
                MessageBox.Show("不是有效的网络锁ID。", "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return "";
            }
            return result;
        }
        catch (Exception ex)
        {
            MessageBox.Show("无法获取网络数据，错误原因是" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            return null;
        }
    }
}
