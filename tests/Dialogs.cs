using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Answers the modal dialogs that the code under test opens, so that no test is left waiting.
/// </summary>
public static class Dialogs
{
    /// <summary>
    /// Runs act; each modal form it opens is handed to the next answer (one left over is
    /// cancelled). Returns the texts of the message boxes, in order.
    /// </summary>
    public static List<string> Answer(Action act, params Action<Form>[] answers)
    {
        var texts = new List<string>();
        var seen = new HashSet<Form>();
        int next = 0;
        var timer = new Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (!form.Modal || !form.Visible || !seen.Add(form))
                    continue;
                var text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                texts.Add(text == null ? form.Text : (string)text.GetValue(form));
                if (next < answers.Length)
                    answers[next++](form);
                else
                    form.DialogResult = DialogResult.Cancel;
            }
        };
        timer.Start();
        try { act(); }
        finally { timer.Stop(); timer.Dispose(); }
        return texts;
    }

    public static Action<Form> Reply(DialogResult result) => form => form.DialogResult = result;

    /// <summary>Calls a form's private event handler as a click would.</summary>
    public static void Click(object form, string handler) =>
        form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(form, new object[] { null, EventArgs.Empty });

    public static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
}
