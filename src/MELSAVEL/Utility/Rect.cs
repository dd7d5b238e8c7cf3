/*
 * A mutable, serializable rectangle stored as a location plus a size, and ControlPosition, which
 * records a control's size and location with Save and applies them again with Restore. An empty
 * size marks a position that was never saved, and in that case Restore leaves the control
 * unchanged.
 */
namespace MELSAVEL.Utility
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    [Serializable]
    public class Rect : ICloneable
    {
        private Size m_size;
        public Size Size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        private Point m_loc;
        public Point Location
        {
            get { return m_loc; }
            set { m_loc = value; }
        }

        public Rect()
        {
            m_size = Size.Empty;
            m_loc = Point.Empty;
        }

        public Rect(Rectangle r)
        {
            m_size = r.Size;
            m_loc = r.Location;
        }

        public int Left
        {
            get { return m_loc.X; }
            set { m_loc.X = value; }
        }

        public int Top
        {
            get { return m_loc.Y; }
            set { m_loc.Y = value; }
        }

        /// <summary>
        /// Setting Right or Bottom keeps Left or Top fixed and changes the size instead; with Left
        /// 10, setting Right to 50 gives Width 40.
        /// </summary>
        public int Right
        {
            get { return m_loc.X + m_size.Width; }
            set { m_size.Width = value - m_loc.X; }
        }

        public int Bottom
        {
            get { return m_loc.Y + m_size.Height; }
            set { m_size.Height = value - m_loc.Y; }
        }

        public int Width
        {
            get { return m_size.Width; }
            set { m_size.Width = value; }
        }

        public int Height
        {
            get { return m_size.Height; }
            set { m_size.Height = value; }
        }

        public Rectangle Rectangle
        {
            get
            {
                return new Rectangle(m_loc, m_size);
            }
            set
            {
                m_loc = value.Location;
                m_size = value.Size;
            }
        }

        /// <summary>
        /// Depends only on the size: Size.IsEmpty is true only when width and height are both 0,
        /// whatever the location.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return m_size.IsEmpty;
            }
        }

        /// <summary>
        /// Returns a separate Rect built from the current location and size.
        /// </summary>
        public object Clone()
        {
            return new Rect(Rectangle);
        }
    }

    /// <summary>
    /// Flags can be combined; Default restores both size and position.
    /// </summary>
    [Flags]
    public enum ControlPositionFlags
    {
        Size = 1,
        Position = 2,
        Default = Size | Position
    }

    [Serializable]
    public class ControlPosition : Rect
    {
        public ControlPosition()
            : base()
        {
        }

        public ControlPosition(Control ctrl)
            : this()
        {
            Save(ctrl);
        }

        public void Save(Control ctrl)
        {
            this.Size = ctrl.Size;
            this.Location = ctrl.Location;
        }

        /// <summary>
        /// Applies only the parts selected by the flags. For a Form, restoring the position also
        /// sets StartPosition to Manual so that the saved Location is used rather than automatic
        /// placement.
        /// </summary>
        public void Restore(Control ctrl, ControlPositionFlags flags)
        {
            if (!this.IsEmpty)
            {
                if ((flags & ControlPositionFlags.Size) != 0)
                    ctrl.Size = this.Size;
                if ((flags & ControlPositionFlags.Position) != 0)
                {
                    ctrl.Location = this.Location;
                    Form frm = ctrl as Form;
                    if (frm != null)
                        frm.StartPosition = FormStartPosition.Manual;
                }
            }
        }

        public void Restore(Control ctrl)
        {
            Restore(ctrl, ControlPositionFlags.Default);
        }
    }
}
