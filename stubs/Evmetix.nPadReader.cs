// Stand-in for the Evmetix.nPadReader library, the reader of PAD page-layout documents that Evmetix.Live.Ink's
// PadDocumentImpl builds its document model from. The reader is not here, so Pad refuses every
// document; the rest of the ink library runs.
using System;

namespace Evmetix.nPadReader
{
    public class Pad
    {
        public Pad(byte[] padData)
        {
            throw new NotSupportedException("PAD documents cannot be read: the nPadReader library is not available.");
        }

        public AreaProperty[] Properties { get; }
        public Page[] Pages { get; }
    }

    public class AreaProperty
    {
        public string Name { get; }
        public object Value { get; }
    }

    public class Rectangle
    {
        public int Top { get; }
        public int Left { get; }
        public int Width { get; }
        public int Height { get; }
    }

    public class Page
    {
        public string PageAddress { get; }
        public string LayoutImage { get; }
        public string Name { get; }
        public Rectangle Position { get; }
        public Rectangle Bounds { get; }
        public AreaProperty[] Properties { get; }
        public DrawingArea[] DrawingAreas { get; }
        public Pidget[] Pidgets { get; }
    }

    public class UserArea
    {
        public string Name { get; }
        public Rectangle Position { get; }
        public Rectangle Bounds { get; }
        public AreaProperty[] Properties { get; }
    }

    public class DrawingArea : UserArea
    {
        public UserArea[] UserAreas { get; }
    }

    public class PidgetGroup
    {
        public Rectangle Position { get; }
        public Rectangle Bounds { get; }
    }

    public class Pidget
    {
        public string Name { get; }
        public int Id { get; }
        public PidgetGroup PidgetGroup { get; }
    }
}
