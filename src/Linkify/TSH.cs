namespace Linkify
{
    using System;
    using EnvDTE;

    /// <summary>
    /// Helper class that saves the document point before and restores it when it is
    /// destroyed. 
    /// </summary>
    internal class TSHSavePos : IDisposable
    {
        /// <summary>
        /// Remembers both ends of the selection as absolute offsets, so the caller can move the
        /// selection freely and have it put back on Dispose.
        /// </summary>
        private int m_prevActiveOffset;
        private int m_prevAnchorOffset;
        private TextSelection m_sel;

        public TSHSavePos(TextSelection sel)
        {
            m_sel = sel;
            m_prevActiveOffset = m_sel.ActivePoint.AbsoluteCharOffset;
            m_prevAnchorOffset = m_sel.AnchorPoint.AbsoluteCharOffset;
        }

        /// <summary>
        /// Finalizer for class. Ensures resources are reclaimed even if Dispose is not called.
        /// </summary>
        ~TSHSavePos()
        {
            Dispose(false);
        }

        /// <summary>
        /// IDisposable interface implementation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed;
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Moving to the anchor collapses the selection; extending to the active point then
                // restores both the range and its direction.
                m_sel.MoveToAbsoluteOffset(m_prevAnchorOffset, false);
                m_sel.MoveToAbsoluteOffset(m_prevActiveOffset, true);
            }
            // Set even on a repeat call, so a second Dispose or the finalizer does nothing.
            disposed = true;
        }
    }

    public class TSH
    {
        /// <summary>
        /// Get the whole line containing the selection of an EnvDTE.TextSelection, together
        /// with the selection's start and end offsets within that line.
        /// </summary>
        public static string GetLine(TextSelection sel, out int selStart, out int selEnd)
        {
            // Reading the line moves the selection; the using block puts the user's selection back
            // afterwards.
            using (new TSHSavePos(sel))
            {
                int anchorOffset = sel.AnchorPoint.AbsoluteCharOffset;
                int activeOffset = sel.ActivePoint.AbsoluteCharOffset;
                sel.StartOfLine(EnvDTE.vsStartOfLineOptions.vsStartOfLineOptionsFirstColumn, false);
                int lineOffset = sel.ActivePoint.AbsoluteCharOffset;
                // Offsets are made relative to the line start and ordered. With the line at 100,
                // anchor 108 and active 103, selStart is 3 and selEnd is 8.
                selStart = anchorOffset - lineOffset;
                selEnd = activeOffset - lineOffset;
                if (selEnd < selStart)
                {
                    int i = selEnd;
                    selEnd = selStart;
                    selStart = i;
                }

                // Extends from column one to the end of the line, so Text is the whole line.
                // selEnd is clamped when the selection runs past this line.
                sel.EndOfLine(true);
                string s = sel.Text;
                if (selEnd > s.Length)
                    selEnd = s.Length;
                return s;
            }
        }
        public static string GetLine(TextSelection sel)
        {
            int selStart;
            int selEnd;
            return GetLine(sel, out selStart, out selEnd);
        }
    }
}
