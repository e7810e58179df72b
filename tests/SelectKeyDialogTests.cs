/*
 * Checks that SelectKey returns the SHELL_PWDSM2_KEY value when it is set, and an empty string
 * once it is cleared.
 */
using System;
using System.Windows.Forms;
using Xunit;

public class SelectKeyDialogTests
{
    [Fact]
    public void SelectKeyGivesTheRegistrarsKeyOrNothingWhenCancelled()
    {
        var owner = new Form();
        try
        {
            Environment.SetEnvironmentVariable("SHELL_PWDSM2_KEY", "ABCDEF123456");
            Assert.Equal("ABCDEF123456", SelectKeyDialog.SelectKey(owner));
            Environment.SetEnvironmentVariable("SHELL_PWDSM2_KEY", null);
            Assert.Equal("", SelectKeyDialog.SelectKey(owner));
        }
        finally
        {
            owner.Dispose();
        }
    }
}
