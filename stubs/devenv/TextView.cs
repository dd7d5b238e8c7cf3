// Stand-in for Visual Studio (devenv): the text of a file, with a selection over it that plays
// EnvDTE.TextSelection for the add-in.
namespace Devenv
{
    using System;
    using EnvDTE;

    public class TextView
    {
        private readonly string m_text;
        private int m_anchor;
        private int m_active;

        /// <summary>The caret at the line and column (1-based); the selection reaches to
        /// endColumn on that line.</summary>
        public TextView(string text, int line, int column, int endColumn)
        {
            m_text = text.Replace("\r\n", "\n");
            int start = 0;
            for (int i = 1; i < line; i++)
            {
                start = m_text.IndexOf('\n', start) + 1;
                if (start == 0)
                    throw new ArgumentException("The file has no line " + line);
            }
            m_anchor = Math.Min(start + column - 1, LineEnd(start));
            m_active = Math.Min(start + endColumn - 1, LineEnd(start));
        }

        private int LineStart(int pos)
        {
            return pos == 0 ? 0 : m_text.LastIndexOf('\n', pos - 1) + 1;
        }

        private int LineEnd(int pos)
        {
            int end = m_text.IndexOf('\n', pos);
            return end < 0 ? m_text.Length : end;
        }

        private object Move(int pos, bool extend)
        {
            m_active = pos;
            if (!extend)
                m_anchor = pos;
            return null;
        }

        // VS counts offsets from 1, and a line break as one character.
        private static VirtualPoint Point(int pos)
        {
            return Fake.Of<VirtualPoint>(new Answers { { "get_AbsoluteCharOffset", a => pos + 1 } });
        }

        public TextSelection Selection()
        {
            return Fake.Of<TextSelection>(new Answers
            {
                { "get_AnchorPoint", a => Point(m_anchor) },
                { "get_ActivePoint", a => Point(m_active) },
                { "get_Text", a => m_text.Substring(Math.Min(m_anchor, m_active), Math.Abs(m_active - m_anchor)) },
                { "StartOfLine", a => Move(LineStart(m_active), (bool)a[1]) },
                { "EndOfLine", a => Move(LineEnd(m_active), (bool)a[0]) },
                { "MoveToAbsoluteOffset", a => Move((int)a[0] - 1, (bool)a[1]) },
            });
        }
    }
}
