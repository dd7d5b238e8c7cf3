namespace Linkify
{
    using Extensibility;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio.CommandBars;
    using System;

    public partial class Connect
    {
        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _applicationObject = (DTE2)application;
            _addInInstance = (AddIn)addInInst;
            if (_applicationObject.Globals.get_VariableExists(idLinkifySettings))
                settings = Settings.LoadFromString((string)_applicationObject.Globals[idLinkifySettings]);
            else
                settings = Settings.GenerateSample();

            if (connectMode == ext_ConnectMode.ext_cm_UISetup)
            {
                object[] contextGUIDS = new object[] { };
                Commands2 commands = (Commands2)_applicationObject.Commands;
                CommandBar menuBar = ((CommandBars)_applicationObject.CommandBars)["MenuBar"];
                CommandBarPopup toolsPopup = (CommandBarPopup)menuBar.Controls["Tools"];
                try
                {
                    Command command = commands.AddNamedCommand2(_addInInstance, "Linkify", "Linkify",
                        "Opens the link under the cursor", true, 59, ref contextGUIDS,
                        (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled,
                        (int)vsCommandStyle.vsCommandStylePictAndText, vsCommandControlType.vsCommandControlTypeButton);
                    command.AddControl(toolsPopup.CommandBar, 1);
                }
                catch (ArgumentException)
                {
                    // the command exists already: Visual Studio kept it from an earlier setup
                }
            }
        }
    }
}
