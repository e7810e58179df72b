/*
 * Opens a real MainForm and checks the values OnLoad reads from the shipped settings and key.ini.
 * It then checks that the 选择密钥 button copies the dialog's key into keyBox.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class MainFormTests
{
    [Fact]
    public void MainWindowLoadsItsSettingsAndTakesTheRegistrarsKey()
    {
        string webId = null, chosen = null;
        object[] keys = null;
        // SelectKeyDialog returns this variable's value. The variable is cleared afterwards
        // because an unset variable must give an empty key.
        Environment.SetEnvironmentVariable("SHELL_PWDSM2_KEY", "FEDCBA654321");
        try
        {
            var seen = Ui.Run(f =>
            {
                webId = f.Controls["webIdBox"].Text;
                keys = ((ComboBox)f.Controls["keyBox"]).Items.Cast<object>().ToArray();
                f.Controls.OfType<Button>().Single(b => b.Text == "选择密钥").PerformClick();
                chosen = f.Controls["keyBox"].Text;
            }, () => webId != null, form: new MainForm());
            Assert.Empty(seen);
        }
        finally
        {
            Environment.SetEnvironmentVariable("SHELL_PWDSM2_KEY", null);
        }

        Assert.Equal("Wid:1001", webId);
        Assert.Equal("http://127.0.0.1:18080/", ApiClient.BaseUrl);
        Assert.Equal(new object[] { "99887766AABB", "0F1E2D3C4B5A", "A1B2C3D4E5F6" }, keys);
        Assert.Equal("FEDCBA654321", chosen);
    }
}
