/*
 * Exercises three helpers: ComboBoxTagger, which selects combo-box items by tag rather than by
 * text; ControlPosition, which restores a saved rectangle to a form as its flags say; and
 * RxHelper.GetValue, which takes a value out of a regex match.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Linkify.utility;
using MELSAVEL.Utility;
using Utility;
using Xunit;

namespace Linkify.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void ComboBoxTaggerSelectsByTag()
        {
            ComboBox comboBox = new ComboBox();
            ComboBoxTagger tagger = new ComboBoxTagger(comboBox);
            tagger.Add("Default", Protocol.Separator.SpecialChar);
            tagger.Add("RegEx", Protocol.Separator.RegEx);
            // Adding items selects none, so the tag stays null until one is set.
            Assert.Null(tagger.SelectedItem);
            tagger.SelectedItem = Protocol.Separator.RegEx;
            Assert.Equal("RegEx", comboBox.Text);
            Assert.Equal(Protocol.Separator.RegEx, tagger.SelectedItem);
            // Setting null clears the selection, leaving index -1.
            tagger.SelectedItem = null;
            Assert.Equal(-1, comboBox.SelectedIndex);
            Assert.Null(tagger.SelectedItem);
        }

        [Fact]
        public void ControlPositionRestoresWhatTheFlagsName()
        {
            ControlPosition position = new ControlPosition();
            position.Rectangle = new Rectangle(10, 20, 300, 200);
            using (Form form = new Form())
            {
                // With only the Size flag the location is left alone and StartPosition is not
                // switched to Manual.
                position.Restore(form, ControlPositionFlags.Size);
                Assert.Equal(new Size(300, 200), form.Size);
                Assert.NotEqual(FormStartPosition.Manual, form.StartPosition);
                // Without flags the location is restored too, and StartPosition becomes Manual so
                // that location is used when the form shows.
                position.Restore(form);
                Assert.Equal(new Point(10, 20), form.Location);
                Assert.Equal(FormStartPosition.Manual, form.StartPosition);
            }
        }

        [Fact]
        public void RxHelperTakesTheNamedGroupElseTheFirstGroupElseTheMatch()
        {
            // Group 1 is 42 and the named group link is 7: asking for link gives 7, asking without
            // a name falls back to group 1, and a pattern without groups gives the whole match
            // #42.
            Match m = Regex.Match("bug #42 in 7", @"#(\d+) in (?<link>\d+)");
            Assert.Equal("7", RxHelper.GetValue(m, "link"));
            Assert.Equal("42", RxHelper.GetValue(m));
            Assert.Equal("#42", RxHelper.GetValue(Regex.Match("bug #42", @"#\d+")));
            // A missing group name and a failed match both give null.
            Assert.Null(RxHelper.GetValue(Regex.Match("bug #42", @"#(?<link>\d+)"), "missing"));
            Assert.Null(RxHelper.GetValue(Regex.Match("bug", @"#(\d+)")));
        }
    }
}
