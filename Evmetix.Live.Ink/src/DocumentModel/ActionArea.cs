using System;

namespace Evmetix.Live.Ink.DocumentModel
{
    /// <summary>
    /// Represents an action area on a pattern surface.
    /// </summary>
    public class ActionArea : IInkContainer, ILayout, IProperties, IPatternArea
    {
        private Stroke[] _cachedStrokes = null;
        private DateTime _cachedTime = DateTime.MinValue;
        private int _Id;

        /// <summary>
        /// The unique identity this pidget refers to.
        /// </summary>
        public int Id
        {
            get { return _Id; }
            internal set { _Id = value; }
        }

        PropertyImpl _PropertyImpl = new PropertyImpl();        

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

        protected Page _page;
        private Position _Location;
        private int _Width;
        private int _Height;
        private string _Name;
        private Position _Position;
        
        /// <summary>
        /// Construct an ActionArea defined within a document page
        /// </summary>
        /// <param name="ownerPage">The page which owns this action area</param>
        public ActionArea(Page ownerPage)
        {
            _page = ownerPage;
        }
        
        /// <inheritdoc/>
        public Position Location
        {
            get { return _Location; }
            internal set { _Location = value; }
        }
        /// <summary>
        /// The width of the action area expressed in Latice Units (LU)
        /// </summary>
        public int WidthAsAu
        {
            get { return _Width * 8; }
        }
        /// <summary>
        /// The height of the action area expressed in Latice Units (LU)
        /// </summary>
        public int HeightAsAu
        {
            get { return _Height * 8; }
        }
        /// <summary>
        /// The width of the action area expressed in Evmetix Diameter (AD)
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
        /// The height of the action area expressed in Evmetix Diameter (AD)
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
        /// The name of the action area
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
    }
}
