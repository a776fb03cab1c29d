using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace braroRia.Tests
{
    /// <summary>Answers the message boxes shown on this thread, as their user would.</summary>
    static class MessageBoxes
    {
        /// <summary>Runs the action, closing each message box it shows; returns their texts.</summary>
        public static List<string> During(Action action)
        {
            List<string> texts = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        texts.Add(Priv.Get<string>(f, "msgbox_text"));
                        f.Close();
                    }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                timer.Dispose();
            }
            return texts;
        }

        /// <summary>Lets the window handle its messages until the condition holds or time runs out.</summary>
        public static bool Pump(Func<bool> condition, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }
    }
}
