using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Linkify.Tests
{
    /// <summary>The command, through Connect as the devenv stand-in loads it.</summary>
    public class ConnectTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of this class for each test, so each test gets its own Ide,
        /// disposed afterwards.
        /// </summary>
        private readonly Ide ide = new Ide();

        public void Dispose()
        {
            ide.Dispose();
        }

        private void Store(params Protocol[] definitions)
        {
            Settings settings = new Settings();
            settings.protocols.AddRange(definitions);
            ide.Store(settings);
        }

        private static string[] Info(Form confirm)
        {
            return Dialogs.Get<ListView>(confirm, "m_lvInfo").Items.Cast<ListViewItem>().Select(i => i.Text + "=" + i.SubItems[1].Text).ToArray();
        }

        [Fact]
        public void LoadRegistersTheCommandAndALinkStartsItsTarget()
        {
            // "REC:" in the text still picks the "rec:" definition, since case is ignored, and
            // both * in the arguments take the value abc.
            Protocol p = ide.Definition("rec:");
            p.args = "--id=* *";
            Store(p);
            string printed = ide.Run("see REC:ab|c now", false);
            Assert.Contains("registered command Linkify.Connect.Linkify", printed);
            Assert.Contains("added Linkify.Connect.Linkify to the menu Tools", printed);
            Assert.Equal("--id=abc abc", ide.Started());
        }

        /// <summary>
        /// Default ends the value at ')' or ';' and reads a quoted value whole; Space keeps
        /// punctuation up to the next space; LineRemainder takes the rest of the line; RegEx takes
        /// the group named link, else the first group. urlEscape turns "a b&amp;c" into "a+b%26c".
        /// </summary>
        [Theory]
        [InlineData("Default", "", false, false, "x rec:a|b).c", "ab")]
        [InlineData("Default", "", false, false, "x |(rec:ab;c)", "ab")]
        [InlineData("Space", "", false, false, "rec:|a).b;c d", "a).b;c")]
        [InlineData("Default", "", false, false, "rec:|\"a b\" c", "a b")]
        [InlineData("LineRemainder", "", false, false, "rec:|a b. c", "a b. c")]
        [InlineData("RegEx", @"#(?<link>\d+)", false, false, "rec:| see #42 (#7)", "42")]
        [InlineData("RegEx", @"#(\d+)", false, false, "rec:| see #42", "42")]
        [InlineData("Default", "", true, false, "rec:|\"a b&c\"", "a+b%26c")]
        [InlineData("Default", "", false, true, "rec:|abc", "abc")]
        public void EndOfLinkRules(string separator, string regEx, bool urlEscape, bool expandEnvVars, string line, string expected)
        {
            Protocol p = ide.Definition("rec:");
            p.separator = (Protocol.Separator)Enum.Parse(typeof(Protocol.Separator), separator);
            p.regEx = regEx;
            p.urlEscape = urlEscape;
            p.expandEnvVars = expandEnvVars;
            // The executable is named through a variable set to the test target, so the target
            // starts only if that name is expanded.
            if (expandEnvVars)
            {
                Environment.SetEnvironmentVariable("LINKIFY_TEST_TARGET", ide.Target);
                p.exe = "%LINKIFY_TEST_TARGET%";
            }
            Store(p);
            ide.Run(line, false);
            Assert.Equal(expected, ide.Started());
        }

        [Fact]
        public void OutputWindowIsASourceAndTheSelectionIsRestored()
        {
            Store(ide.Definition("rec:"));
            ide.Run("build: rec:|out|put done", true);
            Assert.Equal("output", ide.Started());
            EnvDTE.TextSelection selection = ide.LastView.Selection();
            // The selection's anchor and active offsets must be the same after the command as
            // where the text put them before it.
            Assert.Equal(new[] { 23, 26 }, new[] { selection.AnchorPoint.AbsoluteCharOffset, selection.ActivePoint.AbsoluteCharOffset });
        }

        [Theory]
        [InlineData("cbRun", "abc")]
        [InlineData("cbCancel", null)]
        [InlineData("cbEditSettings", null)]
        public void TestModeConfirms(string button, string started)
        {
            Settings settings = new Settings();
            settings.TestMode = true;
            settings.protocols.Add(ide.Definition("rec:"));
            settings.protocols[0].utilityUrl = "https://example.com/rec";
            ide.Store(settings);
            string[] info = null;
            string moreInfo = null;
            Action<Form> confirm = form =>
            {
                info = Info(form);
                LinkLabel link = Dialogs.Get<LinkLabel>(form, "lblMoreInfoLink");
                moreInfo = link.Visible ? link.Text : null;
                Dialogs.Click(form, button);
            };
            Action<Form> config = form => Dialogs.Click(form, "cbCancel");
            // Edit settings swaps the confirm dialog for the configuration dialog, so a second
            // step cancels that one; only Run starts the target.
            ide.Run("rec:|abc", false, button == "cbEditSettings" ? new[] { confirm, config } : new[] { confirm });
            Assert.Equal(new[] { "Protocol=rec:", "Value=[abc]", "Description=", "Run=" + ide.Target, "Arguments=abc", "=", "Line=rec:abc", "Source=TextSelection" }, info);
            Assert.Equal("https://example.com/rec", moreInfo);
            Assert.Equal(started, ide.Started(started != null));
        }

        [Fact]
        public void ATargetThatCannotStartShowsTheError()
        {
            Protocol p = ide.Definition("rec:");
            p.exe = ide.Dir + "/missing-tool";
            Store(p);
            string[] info = null;
            bool runVisible = true;
            ide.Run("rec:|abc", false, form =>
            {
                info = Info(form);
                runVisible = Dialogs.Get<Button>(form, "cbRun").Visible;
                Dialogs.Click(form, "cbCancel");
            });
            // An unstartable target puts an Error row first, still shows its path under Run, and
            // hides the Run button.
            Assert.StartsWith("Error=", info[0]);
            Assert.Contains("Run=" + ide.Dir + "/missing-tool", info);
            Assert.False(runVisible);
        }

        [Fact]
        public void NoLinkOpensTheConfigurationWhoseSettingsAreStoredAndLoadedNextTime()
        {
            Store(ide.Definition("rec:"));
            ide.Run("no |link here", false, form =>
            {
                form.Location = new System.Drawing.Point(40, 30);
                ((FormConfig)form).EditSettings.protocols[0].prefix = "link";
                Dialogs.Click(form, "cbOK");
            });
            Assert.Null(ide.Started(false));
            Assert.Equal(new System.Drawing.Point(40, 30), ide.Stored().CPConfig.Location);

            // The second run reads the settings stored by OK, so "link" now matches and the
            // default separator gives "here".
            ide.Run("no |link here", false);
            Assert.Equal("here", ide.Started());
        }
    }
}
