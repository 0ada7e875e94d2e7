using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RTLS.Tests
{
    /// <summary>
    /// Drives the analyzer as the program does (the form built as Program.Main builds it, its own
    /// handlers) and answers its modal dialogs, recording what they said.
    /// </summary>
    /// <summary>Every test class: the windows a test started are closed after it.</summary>
    public abstract class AppTest : IDisposable
    {
        public void Dispose()
        {
            Harness.StopAll();
        }
    }

    static class Harness
    {
        public static readonly string ExeDir = Path.GetDirectoryName(typeof(AnalyzerForm).Assembly.Location);
        public static readonly string WlsConfig = Path.Combine(ExeDir, "wls_config.ini");
        public static readonly string Configuration = Path.Combine(ExeDir, "configuration.ini");

        /// <summary>Texts of the message boxes shown since the last Reset.</summary>
        public static readonly List<string> Messages = new List<string>();
        /// <summary>How the next modal dialogs but message boxes are answered; message boxes get OK.</summary>
        public static Func<Form, DialogResult> Answer;

        private static System.Windows.Forms.Timer answerer;
        private static readonly List<AnalyzerForm> started = new List<AnalyzerForm>();

        public static void Reset(string wlsConfig, string configuration)
        {
            // The program trims its INI and log paths to relative ones, resolved from the root.
            StopAll();
            Environment.CurrentDirectory = "/";
            Directory.CreateDirectory(Path.Combine(ExeDir, "Log"));
            File.WriteAllText(WlsConfig, wlsConfig.Replace("\n", "\r\n"));
            File.WriteAllText(Configuration, configuration.Replace("\n", "\r\n"));
            Messages.Clear();
            Answer = null;
            if (answerer == null)
            {
                answerer = new System.Windows.Forms.Timer();
                answerer.Interval = 50;
                answerer.Tick += AnswerDialogs;
            }
            answerer.Start();
        }

        private static void AnswerDialogs(object sender, EventArgs e)
        {
            foreach (Form form in new List<Form>(EnumerateForms()))
            {
                if (!form.Modal || !form.Visible)
                    continue;
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (text != null)
                    Messages.Add((string)text.GetValue(form));
                DialogResult result = Answer == null || text != null ? DialogResult.OK : Answer(form);
                if (result != DialogResult.None)
                    form.DialogResult = result;
            }
        }

        private static IEnumerable<Form> EnumerateForms()
        {
            foreach (Form form in Application.OpenForms)
                yield return form;
        }

        /// <summary>Answers a file dialog by typing the path into its file name box and pressing Open.</summary>
        public static DialogResult ChooseFile(Form dialog, string path)
        {
            // The file name box is the dialog's last plain combo box, after the file type box.
            Control name = null;
            foreach (Control control in dialog.Controls)
            {
                if (control.GetType() == typeof(ComboBox))
                    name = control;
            }
            name.Text = path;
            foreach (Control control in dialog.Controls)
            {
                if (control is Button && control.Text == "Open")
                    ((Button)control).PerformClick();
            }
            return DialogResult.None;
        }

        /// <summary>Presses a dialog's button, as a user's click does.</summary>
        public static DialogResult Press(Form dialog, string button)
        {
            Get<Button>(dialog, button).PerformClick();
            return DialogResult.None;
        }

        /// <summary>The analyzer's main window, built and loaded as Program.Main does.</summary>
        public static AnalyzerForm Start()
        {
            // The tag count a new process starts with, which the field arrays are sized by; a
            // Run in an earlier test changed it.
            typeof(AnalyzerForm).GetField("MaxTag", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 1000);
            AnalyzerForm form = new AnalyzerForm();
            started.Add(form);
            form.Show();
            Pump(() => false, 200);
            return form;
        }

        /// <summary>
        /// Ends a run as closing the window does, frees the Modbus TCP port, and (for a window a
        /// failed test left disposed) clears the flags the program's threads loop on.
        /// </summary>
        public static void Stop(AnalyzerForm form)
        {
            if (!form.IsDisposed)
                form.Close();
            Set(form, "analyzer_stop", true);
            bool[] timers = Get<bool[]>(form, "TagTimerEnable");
            for (int i = 0; timers != null && i < timers.Length; i++)
                timers[i] = false;
            foreach (COMPoll poll in Get<COMPoll[]>(form, "comPoll"))
            {
                if (poll != null)
                    poll.polltask_flag = false;
            }
            System.Net.Sockets.TcpListener listener = Get<System.Net.Sockets.TcpListener>(form, "slaveTcpListener");
            if (listener != null)
                listener.Stop();
            // A Run after Stop keeps the slave serving on its first listener and replaces the field.
            object slave = Get<object>(form, "slave");
            if (slave != null)
                Get<System.Net.Sockets.TcpListener>(slave, "listener").Stop();
        }

        public static void StopAll()
        {
            foreach (AnalyzerForm form in started)
                Stop(form);
            started.Clear();
        }

        public static void Pump(Func<bool> done, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static T Get<T>(object target, string name)
        {
            return (T)Member(target, name).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            Member(target, name).SetValue(target, value);
        }

        public static object Call(object target, string name, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            return method.Invoke(target, args);
        }

        private static FieldInfo Member(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return field;
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }
    }
}
