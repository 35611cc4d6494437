using System;
using System.Collections.Generic;

namespace Evmetix.Live.Ink.DocumentModel
{
    /// <summary>
    /// Represents a drawing area on a pattern page.
    /// </summary>
    internal class DrawingArea : IPatternArea, IInkContainer, ILayout, IProperties
    {
        // Local cache for per-request
        private Stroke[] _cachedStrokes = null;
        private DateTime _cachedTime = DateTime.MinValue;
        protected Page _page;
        private Position _Location;
        private int _Width;
        private int _Height;
        private string _Name;
        private Position _Position;
        private PropertyImpl _PropertyImpl = new PropertyImpl();
        private List<ICustomArea> _Areas = new List<ICustomArea>();

        /// <inheritdoc/>
        public Stroke[] StrokeItems
        {
            get 
            {
                // Get the inked graphics, only if we don't yet have the cached (unless invalidated)
                if (_cachedStrokes == null || _cachedTime != _page.ModifiedTime)
                {
                    _cachedTime = _page.ModifiedTime;
                    InsideRectInkFilter Filter = new InsideRectInkFilter(
                        new System.Drawing.Rectangle(Location.LeftAsAu, Location.TopAsAu, WidthAsAu, HeightAsAu));
                    _cachedStrokes = _page.GetStrokes(Filter);
                }

                // And return
                return _cachedStrokes;
            }
        }
        /// <inheritdoc/>
        public Position Location
        {
            get { return _Location; }
            internal set { _Location = value; }
        }
        /// <summary>
        /// The width of the drawing area expressed in Latice Units (LU)
        /// </summary>
        public int WidthAsAu
        {
            get { return _Width * 8; }
        }
        /// <summary>
        /// The height of the drawing area expressed in Latice Units (LU)
        /// </summary>
        public int HeightAsAu
        {
            get { return _Height * 8; }
        }
        /// <summary>
        /// The width of the drawing area expressed in Evmetix Diameter (AD)
        /// </summary>
        public int WidthAsAd
        {
            get { return _Width; }
            internal set { _Width = value; }
        }
        /// <inheritdoc/>
        public double Width
        {
            get { return MeasurementConverter.AuToMm(WidthAsAu); }
        }
        /// <summary>
        /// The height of the drawing area expressed in Evmetix Diameter (AD)
        /// </summary>
        public int HeightAsAd
        {
            get { return _Height; }
            internal set { _Height = value; }
        }
        /// <inheritdoc/>
        public double Height
        {
            get { return MeasurementConverter.AuToMm(HeightAsAu); }
        }
        /// <summary>
        /// The name of the drawing area
        /// </summary>
        public string Name
        {
            get { return _Name; }
            internal set { _Name = value; }
        }             
        /// <inheritdoc/>
        public Position Position
        {
            get { return _Position; }
            internal set { _Position = value; }
        }
        /// <inheritdoc/>
        public Property[] Properties
        {
            get { return _PropertyImpl.Properties; }
            internal set
            {
                _PropertyImpl.Properties = value;
            }
        }
        /// <inheritdoc/>
        public object GetProperty(string propertyName)
        {
            return _PropertyImpl.GetProperty(propertyName);
        }
        /// <summary>
        /// An array of ICustomArea objects defined by user on the drawing area.
        /// </summary>
        public ICustomArea[] Areas
        {
            get { return _Areas.ToArray(); }
            internal set { _Areas.AddRange(value); }
        }

        /// <summary>
        /// Construct a DrawingArea defined within a page
        /// </summary>
        /// <param name="ownerPage">The page which owns this drawing area</param>
        public DrawingArea(Page ownerPage)
        {
            _page = ownerPage;
        }
    }
}
