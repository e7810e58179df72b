using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs a job on a shown form's message loop and answers its message boxes as a user would.
/// </summary>
public static class Ui
{
    /// <summary>
    /// Starts job once the form is shown, answers each message box with answer (or OK), and returns the
    /// boxes seen as "caption|text" once done holds (or after timeoutMs).
    /// </summary>
    public static List<string> Run(Action<Form> job, Func<bool> done, DialogResult answer = DialogResult.OK, int timeoutMs = 15000, Form form = null)
    {
        var seen = new List<string>();
        var answered = new HashSet<Form>();
        form = form ?? new Form();
        var clock = Stopwatch.StartNew();
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            foreach (Form open in Application.OpenForms.OfType<Form>().ToList())
            {
                if (open.GetType().Name != "MessageBoxForm" || !open.Visible || !answered.Add(open))
                {
                    continue;
                }

                var text = open.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(open);
                seen.Add(open.Text + "|" + text);
                // Mono's message box buttons carry no DialogResult: their text names it. A box
                // without the answer's button gets OK.
                var buttons = open.Controls.OfType<Button>().ToList();
                (buttons.Find(b => b.Text == answer.ToString()) ?? buttons.Find(b => b.Text == "OK")).PerformClick();
            }

            if (done() || clock.ElapsedMilliseconds > timeoutMs)
            {
                timer.Stop();
                form.Close();
            }
        };
        form.Shown += (s, e) =>
        {
            timer.Start();
            job(form);
        };
        Application.Run(form);
        timer.Dispose();
        return seen;
    }

    /// <summary>
    /// A condition that holds once ms have passed, for jobs that should do nothing more.
    /// </summary>
    public static Func<bool> After(int ms)
    {
        var clock = Stopwatch.StartNew();
        return () => clock.ElapsedMilliseconds > ms;
    }
}
