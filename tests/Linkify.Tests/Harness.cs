using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Devenv;
using Linkify;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Linkify.Tests
{
    /// <summary>Answers the dialogs that the code under test shows: each step gets the next form
    /// that is shown, in turn, and must close it. A form that no step expects fails the test.</summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Queue<Action<Form>> m_steps;
        private readonly List<Form> m_seen = new List<Form>();
        private readonly System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
        private Exception m_error;

        public Dialogs(params Action<Form>[] steps)
        {
            m_steps = new Queue<Action<Form>>(steps);
            m_timer.Interval = 100;
            m_timer.Tick += Tick;
            m_timer.Start();
        }

        private void Tick(object sender, EventArgs e)
        {
            Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (form == null || m_seen.Contains(form))
                return;
            m_seen.Add(form);
            Action<Form> step = m_steps.Count > 0 ? m_steps.Dequeue() : f => { throw new InvalidOperationException("unexpected dialog: " + f.Text); };
            // posted, so that the timer ticks again for a dialog that the step opens
            form.BeginInvoke((MethodInvoker)delegate
            {
                try
                {
                    step(form);
                }
                catch (Exception x)
                {
                    m_error = m_error ?? x;
                    form.Close();
                }
            });
        }

        public void Dispose()
        {
            m_timer.Dispose();
            if (m_error != null)
                throw new Exception("a dialog step failed", m_error);
            Assert.True(m_steps.Count == 0, m_steps.Count + " expected dialog(s) not shown");
        }

        public static T Get<T>(Form form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        public static void Click(Form form, string button)
        {
            Get<Button>(form, button).PerformClick();
        }

        /// <summary>A step for Mono's file dialog: types the file name and accepts it.</summary>
        public static Action<Form> ChooseFile(string fileName)
        {
            return form =>
            {
                form.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = fileName;
                form.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
            };
        }

        /// <summary>A step that records a message box's text and closes it.</summary>
        public static Action<Form> Message(List<string> texts)
        {
            return form =>
            {
                // Mono's message box paints its text, kept in a field of its own
                texts.Add(string.Join("\n", form.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(form))));
                form.Close();
            };
        }
    }

    /// <summary>Runs the add-in's command as the devenv stand-in does, with definitions whose
    /// target is a script that records its arguments.</summary>
    public class Ide : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "linkify-" + Guid.NewGuid().ToString("N"));
        public readonly string Target;
        public string GlobalsFile { get { return Path.Combine(Dir, "devenv.globals"); } }
        private string Recorded { get { return Path.Combine(Dir, "args.txt"); } }

        public Ide()
        {
            Directory.CreateDirectory(Dir);
            Target = Path.Combine(Dir, "record.sh");
            File.WriteAllText(Target, "#!/bin/sh\necho \"$*\" > '" + Recorded + "'\n");
            Process.Start("chmod", "+x " + Target).WaitForExit();
        }

        public Protocol Definition(string prefix)
        {
            Protocol p = new Protocol();
            p.prefix = prefix;
            p.exe = Target;
            p.args = "*";
            return p;
        }

        /// <summary>Stores settings as the add-in's persisted Globals variable.</summary>
        public void Store(Settings settings)
        {
            new XElement("globals", new XElement("variable", new XAttribute("name", "phLinkifySettings"), settings.SaveToString())).Save(GlobalsFile);
        }

        public Settings Stored()
        {
            return Settings.LoadFromString(XDocument.Load(GlobalsFile).Root.Element("variable").Value);
        }

        /// <summary>Runs the command with the caret where '|' stands in line (a second '|' ends a
        /// selection), answering the dialogs with steps; returns what the stand-in printed.</summary>
        public string Run(string line, bool outputWindow, params Action<Form>[] steps)
        {
            int column = line.IndexOf('|') + 1;
            line = line.Remove(column - 1, 1);
            int endColumn = line.IndexOf('|') + 1;
            if (endColumn > 0)
                line = line.Remove(endColumn - 1, 1);
            TextView view = new TextView("first line\n" + line + "\nlast line\n", 2, column, endColumn > 0 ? endColumn : column);
            LastView = view;
            TextWriter console = Console.Out;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                Host host = new Host(GlobalsFile);
                using (new Dialogs(steps))
                    host.Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Linkify.AddIn"), view, outputWindow);
                host.SaveGlobals();
            }
            finally
            {
                Console.SetOut(console);
            }
            return printed.ToString();
        }

        public TextView LastView;

        /// <summary>The arguments the target was started with, or null if it was not started.</summary>
        public string Started(bool expected = true)
        {
            for (int i = 0; i < (expected ? 100 : 10) && !File.Exists(Recorded); i++)
                Thread.Sleep(100);
            Thread.Sleep(100);
            return File.Exists(Recorded) ? File.ReadAllText(Recorded).TrimEnd('\n') : null;
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
