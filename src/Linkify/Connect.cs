/*
 * Handles the Linkify command in the host IDE. It reads the line holding the current selection
 * from the active output window or editor, matches it against the configured protocols to extract
 * a parameter, fills the protocol's program and argument templates with it, and starts the result.
 * A confirmation dialog can come before the launch or report a failed start. The settings dialog
 * opens when nothing matches, when Shift is held with that option on, or when the user picks Edit
 * Settings. The settings field is read by MatchProtocol and Exec, and it is replaced and persisted
 * when the settings dialog is accepted.
 */
namespace Linkify
{
    using Extensibility;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio.CommandBars;
    using System;
    using System.Diagnostics;
    using MELSAVEL.Utility;
    using System.Web;
    using System.Text.RegularExpressions;

    /// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
	public partial class Connect : IDTExtensibility2, IDTCommandTarget
	{
        /// <summary>
        /// Key under which Exec stores the serialized settings in the host's Globals and marks them
        /// as persisting.
        /// </summary>
        const string idLinkifySettings = "phLinkifySettings";
        /// <summary>
        /// The current configuration. Exec swaps in a new instance when the settings dialog is
        /// accepted, so later matches use the edited protocols.
        /// </summary>
        Settings settings;
        private DTE2 _applicationObject;
        private AddIn _addInInstance;

        /// <summary>
        /// Records where GetSelInfo took the line from; in test mode it is shown in the confirm
        /// dialog.
        /// </summary>
        public enum ETextSource { Null, OutputWindow, TextSelection };
        /// <summary>
        /// An immutable snapshot of one line of text plus the selection offsets inside it, measured
        /// from the line start.
        /// </summary>
        internal class LineInfo
        {
            #region members
            private string m_text;
            private int m_startSelIdx;
            private int m_endSelIdx;
            private ETextSource m_source;
            #endregion

            public LineInfo(string text, int selStart, int selEnd, ETextSource source)
            {
                m_text = text;
                m_startSelIdx = selStart;
                m_endSelIdx = selEnd;
                m_source = source;
            }
            #region properties
            public string Text
            {
                get { return m_text; }
            }

            public int StartSelIdx
            {
                get { return m_startSelIdx; }
            }

            public int EndSelIdx
            {
                get { return m_endSelIdx; }
            }

            public ETextSource Source
            {
                get { return m_source; }
            }

            /// <summary>
            /// LeftSelIdx and RightSelIdx give ordered bounds whatever the direction of the stored
            /// offsets.
            /// </summary>
            public int LeftSelIdx
            {
                get { return Math.Min(m_startSelIdx, m_endSelIdx); }
            }

            public int RightSelIdx
            {
                get { return Math.Max(m_startSelIdx, m_endSelIdx); }
            }

            public string SelectedText
            {
                get { return m_text.Substring(m_startSelIdx, m_endSelIdx - m_startSelIdx); }
            }

            /// <summary>
            /// Returns char 0 for a null text or any index outside the line. The scanning loops in
            /// MatchProtocol rely on this to stop at either end without their own bounds checks; on
            /// "ab", both this[-1] and this[2] are 0.
            /// </summary>
            public char this[int index]
            {
                get
                {
                    return (m_text == null || index < 0 || index >= m_text.Length) ? (char)0: m_text[index];
                }
            }
            #endregion
        }

        /// <summary>
        /// Tries the output window first, using its active pane's selection. Otherwise it uses the
        /// active window's selection if that is a TextSelection. TSH.GetLine supplies the whole
        /// line with offsets ordered so that start is not after end. No window with a text
        /// selection, or any exception from the host, gives null.
        /// </summary>
        LineInfo GetSelInfo()
        {
            Window curWin = _applicationObject.ActiveWindow;
            string lineText = "";
            ETextSource source = ETextSource.Null;
            int selStart = -1;
            int selEnd = -1;
            try
            {
                TextSelection sel = null;
                if (curWin as OutputWindow != null)
                {
                    sel = ((OutputWindow)curWin).ActivePane.TextDocument.Selection;
                    source = ETextSource.OutputWindow;
                }
                if (sel == null && curWin != null)
                {
                    sel = curWin.Selection as TextSelection;
                    source = ETextSource.TextSelection;
                }
                if (sel != null)
                {
                    lineText = TSH.GetLine(sel, out selStart, out selEnd);
                    return new LineInfo(lineText, selStart, selEnd, source);
                }
                return null;
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// A word's left edge is a space, a tab or the line start, which the indexer reports as
        /// char 0.
        /// </summary>
        static bool CharIsLeftStopper(char c)
        {
            return c == ' ' || c == '\t' || c == 0;
        }

        /// <summary>
        /// Maps an opening quote to its closing quote, which is the same character for both quote
        /// kinds. A result of 0 means the leader is not a quote and the plain scan is used.
        /// </summary>
        static char ReverseQuoteOf(char c)
        {
            switch (c)
            {
                case '"':
                case '\'':
                    return c;
                default:
                    return (char)0;
            }
        }

        /// <summary>
        /// Whitespace and the end of the line end a parameter under any separator. The Default
        /// separator also stops at ')', '.' or ';', so trailing punctuation or a closing
        /// parenthesis is left out.
        /// </summary>
        private bool IsEndChar(char c, Protocol.Separator separator)
        {
            if (char.IsWhiteSpace(c) || c == (char)0)
                return true;
            if (separator == Protocol.Separator.Default && (c == ')' || c == '.' || c == ';'))
                return true;
            return false;
        }
        /// <summary>
        /// Finds the protocol whose prefix starts the word containing the selection start and
        /// extracts its parameter. Extraction uses a regex, the rest of the line, quoted text, or a
        /// scan to the next end char, chosen by the protocol's separator. An empty line or no match
        /// returns null with an empty parameter.
        /// </summary>
        Protocol MatchProtocol(LineInfo lineInfo, out string parameter)
        {
            parameter = "";
            if (lineInfo == null || lineInfo.Text.Length == 0)
                return null;
            int pos = lineInfo.StartSelIdx;
            // Walks left from the selection start. On "call foo:bar;" with the selection starting
            // at 7, pos stops at 5 because index 4 is a space.
            while (!CharIsLeftStopper(lineInfo[pos - 1]))
                pos--;
            Protocol protocol = this.settings.protocols.MatchRequest(lineInfo.Text, pos);
            if (protocol == null)
            {
                // handle potential parentheses closure
                if (lineInfo[pos] == '(')
                {
                    // A word such as "(foo:bar" fails at the parenthesis, so matching is retried
                    // one character further on; pos moves past '(' only if that retry succeeds.
                    protocol = this.settings.protocols.MatchRequest(lineInfo.Text, pos+1);
                    if (protocol != null)
                    {
                        pos++;
                    }
                }
                if (protocol == null)
                    return null;
            }
            if (protocol.separator == Protocol.Separator.RegEx)
            {
                // The regex runs on everything after the prefix. The named group "link" is
                // preferred, with a fallback to group 1 or the whole match through RxHelper.
                string s = lineInfo.Text.Substring(pos + protocol.prefix.Length);
                System.Text.RegularExpressions.Regex rx = new System.Text.RegularExpressions.Regex(protocol.regEx, protocol.regExOptions);
                System.Text.RegularExpressions.Match m = rx.Match(s);
                parameter = utility.RxHelper.GetValue(m, "link");
                if (parameter == null)
                    parameter = utility.RxHelper.GetValue(m);
                return protocol;
            }
            else if (protocol.separator == Protocol.Separator.LineRemainder)
            {
                // Takes the rest of the line after the prefix, with trailing whitespace removed.
                parameter = lineInfo.Text.Substring(pos + protocol.prefix.Length);
                parameter = parameter.TrimEnd();
                return protocol;
            }

            // From here pos points at the first character after the prefix.
            pos += protocol.prefix.Length;
            char leader = lineInfo[pos];
            char reverseQuote = ReverseQuoteOf(leader);
            // Quoted form: the parameter is the text between the opening quote and the next
            // identical quote, with both quotes excluded. Without a closing quote the plain scan
            // below runs and keeps the opening quote.
            if (reverseQuote != (char)0)
            {
                int reverseQuotePos = lineInfo.Text.IndexOf(reverseQuote, pos+1);
                if (reverseQuotePos > 0)
                {
                    parameter = lineInfo.Text.Substring(pos + 1, reverseQuotePos - pos - 1);
                    return protocol;
                }
            }
            // end advances while the following character is not an end char. For "call foo:bar;"
            // with prefix "foo:", pos is 9, end stops at 11 because index 12 is ';', and the
            // parameter is "bar". Math.Min keeps the length inside the line.
            int end = pos;
            while (!IsEndChar(lineInfo[end + 1], protocol.separator))
                end++;
            parameter = lineInfo.Text.Substring(pos, Math.Min(end + 1, lineInfo.Text.Length) - pos);
            return protocol;
        }
        /// <summary>Implements the constructor for the Add-in object. Place your initialization code within this method.</summary>
        public Connect()
        {
        }

        #region IDTExtensibility2

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
        }

        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />		
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref System.Array custom)
        {
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref System.Array custom)
        {
        }
		
        /// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated</summary>
        /// <param term='commandName'>The name of the command to determine state for.</param>
        /// <param term='neededText'>Text that is needed for the command.</param>
        /// <param term='status'>The state of the command in the user interface.</param>
        /// <param term='commandText'>Text requested by the neededText parameter.</param>
        /// <seealso class='Exec' />
        public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
        {
            // Reports the Linkify command as supported and enabled; other command names and text
            // requests leave status unchanged.
            if (neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
            {
                if (commandName == "Linkify.Connect.Linkify")
                {
                    status = vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
                    return;
                }
            }
        }

        /// <summary>
        /// Fills the confirm dialog's rows from a match. When exe or args is null, the protocol's
        /// raw template is shown instead. In test mode a blank separator row is followed by the
        /// line text and its source, or by a marker when no line was read.
        /// </summary>
        internal void AddConfirmFormInfo(FormConfirm form, Protocol protocol, string exe, string args, LineInfo lineInfo, string parameter)
        {
            if (protocol != null)
            {
                form.AddInfo("Protocol", protocol.prefix);
                form.AddInfo("Value", "[" + parameter + "]");
                form.AddInfo("Description", protocol.info);
                form.AddInfo("Run", exe ?? protocol.exe);
                form.AddInfo("Arguments", args ?? protocol.args);
                if (!string.IsNullOrEmpty(protocol.utilityUrl))
                    form.SetUrl(protocol.utilityUrl);
            }
            else
            {
                form.AddInfo("Protocol", "(none)");
            }
            if (settings.TestMode)
            {
                if (lineInfo == null)
                    form.AddInfo("lineInfo", "(null)");
                else
                {
                    form.AddInfo("", "");
                    form.AddInfo("Line", lineInfo.Text);
                    form.AddInfo("Source", "" + lineInfo.Source);
                }
            }
        }

        /// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
        /// <param term='commandName'>The name of the command to execute.</param>
        /// <param term='executeOption'>Describes how the command should be run.</param>
        /// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
        /// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
        /// <param term='handled'>Informs the caller if the command was handled or not.</param>
        /// <seealso class='Exec' />
        public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            // The host main window's handle is wrapped so that every dialog opened below is owned
            // by the IDE window.
            System.Windows.Forms.IWin32Window oWin = new Win32WindowImpl(_applicationObject.MainWindow.HWnd);
            handled = false;
            if (executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
            {
                if (commandName == "Linkify.Connect.Linkify")
                {
                    // Linkify command invoked

                    // try to figure out the selected link
                    Protocol protocol = null;
                    string parameter = "";
                    string exe = null;
                    string args = null;
                    // proceed means "open the settings dialog". With the option on and Shift held,
                    // matching and launching are skipped entirely.
                    bool proceed = settings.ShiftForcesConfigMode && (0 != (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift));
                    LineInfo lineInfo = null;
                    if (!proceed)
                    {
                        lineInfo = GetSelInfo();
                        if (lineInfo != null)
                            protocol = MatchProtocol(lineInfo, out parameter);
                        if (protocol != null)
                        {
                            // Encoding happens before substitution, so every '*' in both templates
                            // receives the encoded value; only exe gets its environment variables
                            // expanded.
                            if (protocol.urlEscape)
                                parameter = HttpUtility.UrlEncode(parameter);
                            exe = protocol.exe.Replace("*", parameter);
                            args = protocol.args.Replace("*", parameter);
                            if (protocol.expandEnvVars)
                            {
                                exe = System.Environment.ExpandEnvironmentVariables(exe);
                            }
                        }
                        // In test mode the dialog appears even when nothing matched. Any result
                        // other than OK ends the command without launching or opening settings.
                        // Run and Edit Settings both return OK, and ForceSettings tells which one
                        // was pressed.
                        if (settings.TestMode || (protocol != null && protocol.confirmExecution))
                        {
                            FormConfirm formConfirm = new FormConfirm();
                            formConfirm.SuspendLayout();
                            AddConfirmFormInfo(formConfirm, protocol, exe, args, lineInfo, parameter);
                            formConfirm.ResumeLayout();
                            // Restoring before ShowDialog and saving after it carry the dialog's
                            // placement from one invocation to the next.
                            settings.CPConfirm.Restore(formConfirm);
                            var ret = formConfirm.ShowDialog(oWin);
                            settings.CPConfirm.Save(formConfirm);
                            formConfirm.Dispose();
                            if (ret != System.Windows.Forms.DialogResult.OK)
                                return;
                            proceed = formConfirm.ForceSettings;
                        }
                    }
                    // The program is started through the shell. The else branch is reached when
                    // nothing matched or settings were requested, and in both cases the settings
                    // dialog follows.
                    if (protocol != null && !proceed)
                    {
                        // launch the program configured for the matched protocol
                        try
                        {
                            ProcessStartInfo psi = new ProcessStartInfo(exe, args);
                            psi.UseShellExecute = true;
                            System.Diagnostics.Process.Start(psi);
                        }
                        catch (Exception x)
                        {
                            // A failed start shows the confirm dialog again, with the exception
                            // message as the top row and Run hidden. Choosing Edit Settings there
                            // still leads on to the settings dialog.
                            FormConfirm formConfirm = new FormConfirm();
                            formConfirm.SuspendLayout();
                            formConfirm.AddError(x.Message);
                            AddConfirmFormInfo(formConfirm, protocol, exe, args, lineInfo, parameter);
                            formConfirm.ResumeLayout();
                            settings.CPConfirm.Restore(formConfirm);
                            formConfirm.ShowDialog(oWin);
                            settings.CPConfirm.Save(formConfirm);
                            proceed = formConfirm.ForceSettings;
                            formConfirm.Dispose();
                        }
                    }
                    else
                        proceed = true;

                    if (proceed)
                    {
                        // The dialog edits a clone, so cancelling leaves the live settings
                        // untouched. If cloning fails, the message is shown and the dialog still
                        // opens.
                        FormConfig form = new FormConfig();
                        try
                        {
                            form.EditSettings = settings.Clone() as Settings;
                        }
                        catch (Exception x)
                        {
                            System.Windows.Forms.MessageBox.Show(x.Message);
                        }
                        settings.CPConfig.Restore(form);
                        System.Windows.Forms.DialogResult dr = form.ShowDialog(oWin);
                        settings.CPConfig.Save(form);
                        if (dr == System.Windows.Forms.DialogResult.OK)
                        {
                            // CPConfig is copied from the live settings because the Save just
                            // above updated it there, not on the clone. The accepted settings are
                            // then serialized into a global variable marked to persist.
                            form.EditSettings.CPConfig = settings.CPConfig;
                            settings = form.EditSettings;
                            _applicationObject.Globals[idLinkifySettings] = settings.SaveToString();
                            _applicationObject.Globals.set_VariablePersists(idLinkifySettings, true);
                        }
                        form.Dispose();
                    }

                    // handled is set for the Linkify command whether or not anything was launched,
                    // including when the confirm dialog was cancelled.
                    handled = true;
                }
            }
        }
        #endregion
	}
}
