/*
 * Keeps the link definitions together with the test-mode and shift flags and two dialog positions,
 * and turns the whole set into XML and back with one shared XmlSerializer, either as a string for
 * the VS Globals or as a file. ProtocolList finds the definition for the text at a position by
 * trying definitions in list order. Clone round-trips through XML, while Merge and GenerateSample
 * work on the lists directly.
 */
namespace Linkify
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using MELSAVEL.Utility;

    /// <summary>The link definitions, in the order they are tried.</summary>
    public class ProtocolList : List<Protocol>
    {
        /// <summary>The first enabled definition whose prefix stands in text at pos (case is
        /// ignored); null if none.</summary>
        public Protocol MatchRequest(string text, int pos)
        {
            foreach (Protocol p in this)
            {
                // A definition matches only if it is enabled, has a prefix, and the whole prefix
                // lies within the text from pos; for "see REC:abc" at pos 4, "rec:" fits (4+4 ≤
                // 11) and compares equal, since case is ignored.
                if (p.enabled && p.prefix.Length > 0 && pos + p.prefix.Length <= text.Length
                    && string.Compare(text, pos, p.prefix, 0, p.prefix.Length, StringComparison.OrdinalIgnoreCase) == 0)
                    return p;
            }
            return null;
        }
    }

    /// <summary>Linkify's settings: kept in the VS Globals as a string, and exported to and
    /// imported from .linkify files, both in the same XML form.</summary>
    public class Settings : ICloneable
    {
        public ProtocolList protocols = new ProtocolList();
        public bool TestMode;
        public bool ShiftForcesConfigMode;
        public ControlPosition CPConfirm = new ControlPosition();
        public ControlPosition CPConfig = new ControlPosition();

        static readonly XmlSerializer serializer = new XmlSerializer(typeof(Settings));

        public object Clone()
        {
            // Going through SaveToString and LoadFromString gives a copy that shares no Protocol
            // or ControlPosition objects with this one; only what the serializer writes is carried
            // over.
            return LoadFromString(SaveToString());
        }

        public string SaveToString()
        {
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, this);
            return writer.ToString();
        }

        public static Settings LoadFromString(string text)
        {
            return (Settings)serializer.Deserialize(new StringReader(text));
        }

        public void Save(string fileName)
        {
            using (StreamWriter writer = new StreamWriter(fileName))
                serializer.Serialize(writer, this);
        }

        public static Settings Load(string fileName)
        {
            using (StreamReader reader = new StreamReader(fileName))
                return (Settings)serializer.Deserialize(reader);
        }

        /// <summary>Adds each definition of other whose prefix is not here yet; with overwrite,
        /// a definition with the same prefix takes other's values.</summary>
        public void Merge(Settings other, bool overwrite)
        {
            foreach (Protocol p in other.protocols)
            {
                // FindIndex runs over the growing list, so if other holds the same prefix twice,
                // the second meets the first. Example: mine a:, c: and other x:, c: give a:,
                // other's c:, x: with overwrite, and a:, my c:, x: without. Other's Protocol
                // objects go into this list uncopied.
                int i = protocols.FindIndex(mine => string.Equals(mine.prefix, p.prefix, StringComparison.OrdinalIgnoreCase));
                if (i < 0)
                    protocols.Add(p);
                else if (overwrite)
                    protocols[i] = p;
            }
        }

        public static Settings GenerateSample()
        {
            Settings s = new Settings();

            Protocol p = new Protocol();
            p.prefix = "google:";
            p.info = "Search the web for the word after the prefix, e.g. google:IDTExtensibility2";
            p.exe = "iexplore.exe";
            p.args = "https://www.google.com/search?q=*";
            p.urlEscape = true;
            s.protocols.Add(p);

            p = new Protocol();
            p.prefix = "open:";
            p.info = "Open the file or URL that makes up the rest of the line, e.g. open:C:\\My Documents\\notes.txt";
            p.exe = "*";
            p.separator = Protocol.Separator.LineRemainder;
            p.confirmExecution = true;
            s.protocols.Add(p);

            p = new Protocol();
            p.prefix = "bug";
            p.info = "Show a bug by its number, e.g. bug #1234 or bug: 1234";
            p.exe = "iexplore.exe";
            p.args = "https://bugs.example.com/show_bug.cgi?id=*";
            p.separator = Protocol.Separator.RegEx;
            // After the prefix "bug", \W* skips non-word characters such as " #" or ": ", and the
            // digits form the group named link.
            p.regEx = @"^\W*(?<link>\d+)";
            s.protocols.Add(p);

            p = new Protocol();
            p.prefix = "env:";
            p.info = "Open the folder that an environment variable names, e.g. env:TEMP";
            p.exe = "%*%";
            p.expandEnvVars = true;
            p.separator = Protocol.Separator.Space;
            s.protocols.Add(p);

            return s;
        }
    }
}
