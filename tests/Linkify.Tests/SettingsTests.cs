/*
 * Checks Settings and its protocol list: how MatchRequest picks a protocol at a given position,
 * that each sample protocol finds its own example, and that saving to a file or cloning keeps
 * every value. Each test starts from Settings.GenerateSample, whose first protocol has the prefix
 * google:.
 */
using System;
using System.IO;
using Xunit;

namespace Linkify.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MatchRequestFindsTheFirstEnabledPrefixIgnoringCase()
        {
            Settings settings = Settings.GenerateSample();
            Protocol off = new Protocol();
            off.prefix = "off:";
            off.enabled = false;
            // Inserted first, so the sample's google: protocol moves to index 1 behind a disabled
            // entry.
            settings.protocols.Insert(0, off);
            Assert.Same(settings.protocols[1], settings.protocols.MatchRequest("x GOOGLE:abc", 2));
            // The disabled prefix matches the text, yet null comes back.
            Assert.Null(settings.protocols.MatchRequest("off:abc", 0));
            // Null because the prefix must start at the given position, here 0.
            Assert.Null(settings.protocols.MatchRequest("x google:abc", 0));
            // Null since "goo" is shorter than "google:".
            Assert.Null(settings.protocols.MatchRequest("goo", 0));
        }

        [Fact]
        public void EachSampleFindsItsOwnExample()
        {
            ProtocolList samples = Settings.GenerateSample().protocols;
            foreach (Protocol p in samples)
            {
                // The example is what follows "e.g. " in the info text; the +5 skips those five
                // characters.
                string example = p.info.Substring(p.info.IndexOf("e.g. ") + 5);
                Assert.Same(p, samples.MatchRequest(example, 0));
            }
        }

        [Fact]
        public void AFileKeepsEverySetting()
        {
            Settings settings = Settings.GenerateSample();
            // Non-default values are set so that a field lost by Save or Load changes the
            // serialized string compared below.
            settings.TestMode = true;
            settings.CPConfig.Location = new System.Drawing.Point(3, 4);
            settings.protocols[0].regExOptions = System.Text.RegularExpressions.RegexOptions.IgnoreCase;
            string file = Path.GetTempFileName();
            try
            {
                settings.Save(file);
                Assert.Equal(settings.SaveToString(), Settings.Load(file).SaveToString());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ACloneIsIndependent()
        {
            Settings settings = Settings.GenerateSample();
            Settings clone = (Settings)settings.Clone();
            clone.protocols[0].prefix = "changed:";
            clone.protocols.RemoveAt(1);
            clone.CPConfig.Width = 99;
            Assert.Equal("google:", settings.protocols[0].prefix);
            // The sample holds four protocols and a width of 0, which the clone's changes must
            // leave untouched.
            Assert.Equal(4, settings.protocols.Count);
            Assert.Equal(0, settings.CPConfig.Width);
        }
    }
}
