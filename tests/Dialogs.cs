using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>
    /// Answers the modal dialogs that the code under test opens, as a user would: each step waits
    /// until the topmost dialog is of its type, then acts on it once, posted so that the dialog a
    /// step opens runs its own loop.
    /// </summary>
    static class Dialogs
    {
        internal struct Step
        {
            internal string Type;
            internal Action<Form> Act;
        }

        internal static Step On(string type, Action<Form> act)
        {
            return new Step { Type = type, Act = act };
        }

        /// <summary>A message box's step: keeps its text and presses its button.</summary>
        internal static Step Message(List<string> texts)
        {
            return On("MessageBoxForm", box => { texts.Add((string)Get(box, "msgbox_text")); box.Close(); });
        }

        internal static object Get(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        internal static void Click(Form form, string button)
        {
            ((Button)Get(form, button)).PerformClick();
        }

        /// <summary>Runs start here; returns how many steps were not taken (closing, after 30 s, what is left open).</summary>
        internal static int Run(Action start, params Step[] steps)
        {
            var pending = new Queue<Step>(steps);
            DateTime deadline = DateTime.Now.AddSeconds(30);
            var timer = new Timer { Interval = 100 };
            timer.Tick += delegate
            {
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (top == null)
                {
                    return;
                }
                if (DateTime.Now > deadline)
                {
                    top.BeginInvoke(new Action(top.Close));
                }
                else if (pending.Count > 0 && pending.Peek().Type == top.GetType().Name)
                {
                    Action<Form> act = pending.Dequeue().Act;
                    top.BeginInvoke(new Action(() => act(top)));
                }
            };
            timer.Start();
            try
            {
                start();
            }
            finally
            {
                timer.Dispose();
            }
            return pending.Count;
        }
    }
}
