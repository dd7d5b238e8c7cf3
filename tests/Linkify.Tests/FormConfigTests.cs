/*
 * Exercises the configuration dialog along the add-in's path: Edit clones the settings, shows the
 * dialog with the given steps handed to Dialogs while it is open, and returns the edited copy only
 * on OK. The tests build settings from the sample or from bare prefixes, act on the list, buttons
 * and menu items by control name, and compare the resulting definitions as prefix strings. Export
 * and import use a fresh temporary folder per test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Linkify.Tests
{
    /// <summary>The configuration dialog, opened as the add-in opens it: on a copy of the
    /// settings, read back after OK.</summary>
    public class FormConfigTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps separate runs apart; Dispose deletes the folder with everything
        /// in it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "linkify-" + Guid.NewGuid().ToString("N"));

        public FormConfigTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static Settings Edit(Settings settings, params Action<Form>[] steps)
        {
            FormConfig form = new FormConfig();
            // The dialog works on a clone, so a cancelled edit leaves the caller's settings
            // untouched and yields null.
            form.EditSettings = settings.Clone() as Settings;
            DialogResult result;
            using (new Dialogs(steps))
                result = form.ShowDialog();
            return result == DialogResult.OK ? form.EditSettings : null;
        }

        private static Settings Definitions(params string[] prefixes)
        {
            Settings settings = new Settings();
            foreach (string prefix in prefixes)
            {
                Protocol p = new Protocol();
                p.prefix = prefix;
                // Prefixes starting with "off" become disabled definitions, and Prefixes marks
                // those with "(off)", so enabled flags show up in the compared strings.
                p.enabled = !prefix.StartsWith("off");
                settings.protocols.Add(p);
            }
            return settings;
        }

        private static string[] Prefixes(Settings settings)
        {
            return settings.protocols.Select(p => p.prefix + (p.enabled ? "" : "(off)")).ToArray();
        }

        private static ListView List(Form form)
        {
            return Dialogs.Get<ListView>(form, "lv");
        }

        private static void Menu(Form form, string item)
        {
            Dialogs.Get<ToolStripMenuItem>(form, item).PerformClick();
        }

        [Fact]
        public void SelectingARowEditsItsDefinition()
        {
            // The sample order is google:, open:, bug, env:. bug uses the RegEx separator, so its
            // regular expression box shows, while env: uses Space and hides it. Info typed while
            // bug is selected must reach that definition, and cbNew appends a fifth row.
            Settings result = Edit(Settings.GenerateSample(), form =>
            {
                Assert.Equal(new[] { "google:", "open:", "bug", "env:" }, List(form).Items.Cast<ListViewItem>().Select(i => i.Text));
                List(form).Items[2].Selected = true;
                TextBox edInfo = Dialogs.Get<TextBox>(form, "edInfo");
                Assert.Equal(@"^\W*(?<link>\d+)", Dialogs.Get<TextBox>(form, "edRegEx").Text);
                Assert.True(Dialogs.Get<TextBox>(form, "edRegEx").Visible);
                edInfo.Text = "Bugs";
                List(form).Items[3].Selected = true;
                Assert.Equal("env:", Dialogs.Get<TextBox>(form, "edPrefix").Text);
                Assert.False(Dialogs.Get<TextBox>(form, "edRegEx").Visible);
                Dialogs.Click(form, "cbNew");
                Dialogs.Get<TextBox>(form, "edPrefix").Text = "new:";
                Dialogs.Click(form, "cbOK");
            });
            Assert.Equal("Bugs", result.protocols[2].info);
            Assert.Equal(new[] { "google:", "open:", "bug", "env:", "new:" }, Prefixes(result));
        }

        [Fact]
        public void ABlankDefinitionIsDroppedWhenAnotherRowIsSelected()
        {
            // Trace: the blank row from cbNew is dropped once open: is selected. Clearing open:
            // and selecting row 3 (env:) drops open:, leaving google:, bug, env:. Clearing google:
            // and selecting row 1, which is bug, drops google:, and the selection stays on bug,
            // now row 0, rather than moving to env: at index 1.
            Settings result = Edit(Settings.GenerateSample(), form =>
            {
                TextBox edPrefix = Dialogs.Get<TextBox>(form, "edPrefix");
                Dialogs.Click(form, "cbNew");
                List(form).Items[1].Selected = true;
                Assert.Equal("open:", edPrefix.Text);
                edPrefix.Text = "";
                List(form).Items[3].Selected = true;
                Assert.Equal("env:", edPrefix.Text);
                List(form).Items[0].Selected = true;
                edPrefix.Text = "";
                List(form).Items[1].Selected = true;
                Assert.Equal("bug", edPrefix.Text);
                Assert.Equal("bug", List(form).SelectedItems[0].Text);
                Dialogs.Get<TextBox>(form, "edInfo").Text = "Bugs";
                Dialogs.Click(form, "cbOK");
            });
            Assert.Equal(new[] { "bug", "env:" }, Prefixes(result));
            Assert.Equal("Bugs", result.protocols[0].info);
        }

        [Fact]
        public void RebindingRowsKeepsEachEnabledFlag()
        {
            Settings result = Edit(Definitions("a", "off-b", "c", "d"), form =>
            {
                // Unchecking row 3 disables d; removing a shifts every row up one, and each flag
                // must move with its definition: off-b stays off, c on, d off.
                List(form).Items[3].Checked = false;
                List(form).Items[0].Selected = true;
                Dialogs.Click(form, "cbRemove");
                Dialogs.Click(form, "cbOK");
            });
            Assert.Equal(new[] { "off-b(off)", "c", "d(off)" }, Prefixes(result));
        }

        [Fact]
        public void RemoveAfterClearingThePrefixRemovesOnlyTheSelectedDefinition()
        {
            Settings result = Edit(Definitions("a", "b", "c"), form =>
            {
                // Remove with b's prefix just cleared must take b alone, leaving a and c.
                List(form).Items[1].Selected = true;
                Dialogs.Get<TextBox>(form, "edPrefix").Text = "";
                Dialogs.Click(form, "cbRemove");
                Dialogs.Click(form, "cbOK");
            });
            Assert.Equal(new[] { "a", "c" }, Prefixes(result));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ExportOffersGoToFileOnlyForAWrittenFile(bool writable)
        {
            // No file can be created under /proc, so export fails there; that case queues a
            // message step, expects "Cannot export settings.", and keeps the go-to-file link
            // hidden.
            string file = writable ? Path.Combine(dir, "out.linkify") : "/proc/linkify-test.linkify";
            List<string> messages = new List<string>();
            bool gotoFile = true;
            Action<Form> config = form =>
            {
                Menu(form, "exportToolStripMenuItem");
                gotoFile = Dialogs.Get<LinkLabel>(form, "lblGotoFile").Visible;
                Dialogs.Click(form, "cbCancel");
            };
            Edit(Definitions("a"), writable ? new[] { config, Dialogs.ChooseFile(file) } : new[] { config, Dialogs.ChooseFile(file), Dialogs.Message(messages) });
            Assert.Equal(writable, gotoFile);
            if (writable)
                Assert.Equal(new[] { "a" }, Prefixes(Settings.Load(file)));
            else
                Assert.Contains("Cannot export settings.", messages.Single());
        }

        /// <summary>
        /// Import replaces every definition; Import-add keeps existing ones and appends only new
        /// prefixes, matching Settings.Merge without overwrite; Import-merge also lets the file's
        /// c: replace the old one, matching Merge with overwrite. A file that is not settings
        /// leaves the list as it was and shows one "Cannot import settings" message. The last two
        /// rows select a row first, and the outcome must not change.
        /// </summary>
        [Theory]
        [InlineData("importToolStripMenuItem", "x:=new|c:=new", "x:=new|c:=new")]
        [InlineData("importaddToolStripMenuItem", "x:=new|c:=new", "a:=old|c:=old|x:=new")]
        [InlineData("importmergeToolStripMenuItem", "x:=new|c:=new", "a:=old|c:=new|x:=new")]
        [InlineData("importmergeToolStripMenuItem", null, "a:=old|c:=old")]
        [InlineData("importToolStripMenuItem", "x:=new|c:=new", "x:=new|c:=new", 0)]
        [InlineData("importmergeToolStripMenuItem", "x:=new|c:=new", "a:=old|c:=new|x:=new", 1)]
        public void Import(string item, string fileDefinitions, string expected, int selected = -1)
        {
            string file = Path.Combine(dir, "in.linkify");
            Func<string, Settings> parse = text =>
            {
                Settings s = new Settings();
                // Each "prefix=info" part is split at '=', so "x:=new" gives prefix "x:" and info
                // "new".
                foreach (string[] definition in text.Split('|').Select(d => d.Split('=')))
                {
                    Protocol p = new Protocol();
                    p.prefix = definition[0];
                    p.info = definition[1];
                    s.protocols.Add(p);
                }
                return s;
            };
            if (fileDefinitions != null)
                parse(fileDefinitions).Save(file);
            else
                File.WriteAllText(file, "not settings");
            List<string> messages = new List<string>();
            Action<Form> config = form =>
            {
                if (selected >= 0)
                    List(form).Items[selected].Selected = true;
                Menu(form, item);
                Dialogs.Click(form, "cbOK");
            };
            Settings result = Edit(parse("a:=old|c:=old"), fileDefinitions != null
                ? new[] { config, Dialogs.ChooseFile(file) }
                : new[] { config, Dialogs.ChooseFile(file), Dialogs.Message(messages) });
            Assert.Equal(expected, string.Join("|", result.protocols.Select(p => p.prefix + "=" + p.info)));
            Assert.Equal(fileDefinitions == null ? 1 : 0, messages.Count(m => m.Contains("Cannot import settings")));
        }

        [Fact]
        public void AddDefaultsAddsOnlyNewPrefixes()
        {
            // Only open:, bug and env: are added after google:; the existing google: keeps its own
            // empty exe rather than the sample's.
            Settings mine = Definitions("google:");
            Settings result = Edit(mine, form =>
            {
                Menu(form, "addDefaultsToolStripMenuItem");
                Dialogs.Click(form, "cbOK");
            });
            Assert.Equal(new[] { "google:", "open:", "bug", "env:" }, Prefixes(result));
            Assert.Equal("", result.protocols[0].exe);
        }

        [Fact]
        public void MoreMenuTogglesAndAbout()
        {
            string about = null;
            Settings result = Edit(Definitions("a"), form =>
            {
                Menu(form, "shiftForcesConfigDialogToolStripMenuItem");
                Menu(form, "enableTestModeToolStripMenuItem");
                Assert.True(Dialogs.Get<ToolStripMenuItem>(form, "enableTestModeToolStripMenuItem").Checked);
                Menu(form, "aboutToolStripMenuItem");
                // About leaves a FormAbout among the open forms; clicking its accept button must
                // hide it before the configuration dialog is closed.
                Form aboutForm = Application.OpenForms.OfType<FormAbout>().Single();
                about = string.Join("\n", aboutForm.Controls.Cast<Control>().Select(c => c.Text));
                aboutForm.AcceptButton.PerformClick();
                Assert.False(aboutForm.Visible);
                Dialogs.Click(form, "cbOK");
            });
            Assert.True(result.TestMode && result.ShiftForcesConfigMode);
            Assert.Contains("Linkify " + typeof(FormConfig).Assembly.GetName().Version, about);
        }
    }
}
