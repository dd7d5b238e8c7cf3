// Stand-in for Visual Studio (devenv): loads the add-in that Linkify.AddIn names, as Visual Studio
// does, and plays the IDE's part over a text file: the editor (or the Output window) shows the
// file with the caret on the given line and column, and the add-in's command is run once.
namespace Devenv
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;
    using EnvDTE;
    using EnvDTE80;
    using Extensibility;
    using Microsoft.VisualStudio.CommandBars;

    public class Host
    {
        private readonly string m_globalsFile;
        private readonly Dictionary<string, object> m_variables = new Dictionary<string, object>();
        private readonly HashSet<string> m_persisted = new HashSet<string>();
        private readonly List<string> m_commands = new List<string>();

        /// <summary>The Globals' persisted variables are read from globalsFile, if there.</summary>
        public Host(string globalsFile)
        {
            m_globalsFile = globalsFile;
            if (File.Exists(globalsFile))
            {
                foreach (XElement v in XDocument.Load(globalsFile).Root.Elements("variable"))
                {
                    m_variables[(string)v.Attribute("name")] = v.Value;
                    m_persisted.Add((string)v.Attribute("name"));
                }
            }
        }

        /// <summary>Writes the persisted variables, as Visual Studio does at exit.</summary>
        public void SaveGlobals()
        {
            new XElement("globals", m_persisted.Select(name => new XElement("variable", new XAttribute("name", name), m_variables[name])))
                .Save(m_globalsFile);
        }

        private Globals CreateGlobals()
        {
            return Fake.Of<Globals>(new Answers
            {
                { "get_VariableValue", a => m_variables[(string)a[0]] },
                { "set_VariableValue", a => m_variables[(string)a[0]] = a[1] },
                { "get_VariableExists", a => m_variables.ContainsKey((string)a[0]) },
                { "get_VariablePersists", a => m_persisted.Contains((string)a[0]) },
                { "set_VariablePersists", a => (bool)a[1] ? m_persisted.Add((string)a[0]) : m_persisted.Remove((string)a[0]) },
            });
        }

        private Commands2 CreateCommands()
        {
            return Fake.Of<Commands2>(new Answers
            {
                { "AddNamedCommand2", a =>
                    {
                        string name = ((AddIn)a[0]).ProgID + "." + a[1];
                        m_commands.Add(name);
                        Console.WriteLine("registered command " + name);
                        return Fake.Of<Command>(new Answers
                        {
                            { "AddControl", b =>
                                {
                                    Console.WriteLine("added " + name + " to the menu " + ((CommandBar)b[0]).Name);
                                    return null;
                                }
                            },
                        });
                    }
                },
            });
        }

        /// <summary>A command bar whose controls are the given popup menus, each a bar of its
        /// own.</summary>
        private static CommandBar CreateBar(string name, params string[] popups)
        {
            CommandBarControls controls = Fake.Of<CommandBarControls>(new Answers
            {
                { "get_Item", a =>
                    {
                        if (!popups.Contains((string)a[0]))
                            throw new ArgumentException("No control " + a[0] + " on " + name);
                        CommandBar popupBar = CreateBar((string)a[0]);
                        return Fake.Of<CommandBarControl>(new Answers { { "get_CommandBar", b => popupBar } }, typeof(CommandBarPopup));
                    }
                },
            });
            return Fake.Of<CommandBar>(new Answers { { "get_Name", a => name }, { "get_Controls", a => controls } });
        }

        /// <summary>Loads the add-in that addInFile names and runs its command once, with the
        /// editor showing view, or the Output window when outputWindowActive.</summary>
        public void Run(string addInFile, TextView view, bool outputWindowActive)
        {
            XElement addInElement = XDocument.Load(addInFile).Root.Elements().First(e => e.Name.LocalName == "Addin");
            Func<string, string> field = name => addInElement.Elements().First(e => e.Name.LocalName == name).Value;
            string assemblyFile = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(addInFile)), field("Assembly"));
            string className = field("FullClassName");
            object addIn = Assembly.LoadFrom(assemblyFile).CreateInstance(className);

            TextSelection selection = view.Selection();
            Window activeWindow;
            if (outputWindowActive)
            {
                TextDocument document = Fake.Of<TextDocument>(new Answers { { "get_Selection", a => selection } });
                OutputWindowPane pane = Fake.Of<OutputWindowPane>(new Answers { { "get_TextDocument", a => document } });
                activeWindow = Fake.Of<Window>(new Answers { { "get_ActivePane", a => pane } }, typeof(OutputWindow));
            }
            else
                activeWindow = Fake.Of<Window>(new Answers { { "get_Selection", a => selection } });
            // The main window's handle is always zero here, where Visual Studio returns the handle
            // of its real main window.
            Window mainWindow = Fake.Of<Window>(new Answers { { "get_HWnd", a => IntPtr.Zero } });
            Globals globals = CreateGlobals();
            Commands2 commands = CreateCommands();
            CommandBars commandBars = Fake.Of<CommandBars>(new Answers
            {
                { "get_Item", a => CreateBar((string)a[0], "File", "Edit", "View", "Tools", "Window", "Help") },
            });
            DTE2 dte = Fake.Of<DTE2>(new Answers
            {
                { "get_ActiveWindow", a => activeWindow },
                { "get_MainWindow", a => mainWindow },
                { "get_Globals", a => globals },
                { "get_Commands", a => commands },
                { "get_CommandBars", a => commandBars },
            });
            AddIn addInObject = Fake.Of<AddIn>(new Answers { { "get_ProgID", a => className } });

            IDTExtensibility2 extensibility = (IDTExtensibility2)addIn;
            Array custom = new object[0];
            extensibility.OnConnection(dte, ext_ConnectMode.ext_cm_UISetup, addInObject, ref custom);
            extensibility.OnConnection(dte, ext_ConnectMode.ext_cm_Startup, addInObject, ref custom);
            extensibility.OnStartupComplete(ref custom);

            IDTCommandTarget target = (IDTCommandTarget)addIn;
            foreach (string command in m_commands)
            {
                vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
                object commandText = null;
                target.QueryStatus(command, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
                if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
                    continue;
                object varIn = null;
                object varOut = null;
                bool handled = false;
                target.Exec(command, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
            }

            extensibility.OnBeginShutdown(ref custom);
            extensibility.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }

    public static class Program
    {
        const string Usage = "usage: devenv FILE LINE COLUMN [ENDCOLUMN] [/output]\n"
            + "  runs Linkify's command with the caret at LINE, COLUMN of FILE (a selection to ENDCOLUMN),\n"
            + "  in the editor or, with /output, in the Output window";

        [STAThread]
        public static int Main(string[] args)
        {
            bool output = args.Contains("/output");
            string[] positional = args.Where(a => a != "/output").ToArray();
            int line, column, endColumn = 0;
            if (positional.Length < 3 || positional.Length > 4 || !int.TryParse(positional[1], out line) || !int.TryParse(positional[2], out column)
                || (positional.Length == 4 && !int.TryParse(positional[3], out endColumn)))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            TextView view = new TextView(File.ReadAllText(positional[0]), line, column, positional.Length == 4 ? endColumn : column);
            Host host = new Host("devenv.globals");
            host.Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Linkify.AddIn"), view, output);
            host.SaveGlobals();
            return 0;
        }
    }
}
