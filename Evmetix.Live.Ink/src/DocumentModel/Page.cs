using System;
using System.Collections.Generic;
using System.Drawing;

namespace Evmetix.Live.Ink.DocumentModel
{
    /// <summary>
    /// Represents a page in a pattern document. While the pen is on a page it may produce pen stroke items
    /// defining an action event (via the action area on the page) or an ink event (via any of the patttern
    /// based drawing areas on the page).
    /// </summary>
    public class Page : IProperties, IInkContainer, ILayout, IPatternArea
    {
        #region fields
        private PageAddress _Address;
        private string _BackgroundImage;
        private int _Width;
        private int _Height;
        private string _Name;
        private List<Stroke> _ink = new List<Stroke>();
        private DateTime _modifiedTime = DateTime.Now;
        private List<IPatternArea> _DrawingAreas = new List<IPatternArea>();
        private List<IPatternArea> _ActionAreas = new List<IPatternArea>();

        private PropertyImpl _PropertyImpl = new PropertyImpl();
        #endregion fields

        private Position _Location = new Position(0, 0);
        private Position _Position = new Position(0, 0);
        #region construction

        /// <summary>
        /// Construct a Page with no properties, ink, or areas.
        /// </summary>
        public Page() 
        {
            _Location = new Position(0, 0); 
        }

        #endregion construction

        #region properties

        /// <summary>
        /// The unique page address.
        /// </summary>
        public PageAddress Address
        {
            get { return _Address; }
            internal set { _Address = value; }
        }
        /// <summary>
        /// The background image of the page expressed as name. The actual image can be obtained by the pattern document containing this page
        /// trough the DocumentImageIf interface. 
        /// </summary>
        public string BackgroundImage
        {
            get { return _BackgroundImage; }
            internal set { _BackgroundImage = value; }
        }
        /// <summary>
        /// An array of IPatternArea defined on the page. For example DrawingArea.
        /// </summary>
        public IPatternArea[] DrawingAreas
        {
            get 
            {
                return _DrawingAreas.ToArray();
            }
            internal set { _DrawingAreas.AddRange(value); }
        }
        /// <summary>
        /// An array of IPatternAreas defined on the page.
        /// </summary>
        public IPatternArea[] ActionAreas
        {
            get { return _ActionAreas.ToArray(); }
            internal set { _ActionAreas.AddRange(value); }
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

        #endregion properties

        #region ink

        /// <summary>
        /// All ink data instances hosted by this page. Each ink item defines what pattern area it belongs to
        /// and of what type of events it may produce. 
        /// </summary>
        /// <seealso mref="DrawingArea"/>
        /// <seealso mref="ActionArea"/>
        public Stroke[] StrokeItems
        {
            get { return _ink.ToArray(); }
        }
        /// <summary>
        /// Retrieves values from this container applying filter.
        /// </summary>
        /// <param name="filter"><see mref="InkFilter"/></param>
        /// <returns>Array of values matching the filter criteria</returns>
        public Stroke[] GetStrokes(InkFilter filter)
        {
            return filter.FilterInk(_ink.ToArray());
        }

        /// <summary>
        /// Adds Ink data to this container
        /// </summary>
        /// <param name="items">InkData items to add</param>
        public void AddStrokes(Stroke[] items)
        {
            //add the ink to the list
            //with positions relative to the page

            List<IPatternArea> padAreas = new List<IPatternArea>();
            padAreas.AddRange(DrawingAreas);
            padAreas.AddRange(ActionAreas);
            Stroke newStroke;
            foreach (Stroke stroke in items)
            {
                //overwiting the description of the stroke boundinbox.
                stroke.GetBoundingRectAsAu();
                newStroke = new Stroke();
                newStroke.PageAddress = stroke.PageAddress;
                newStroke.Style = stroke.Style;
                foreach (Sample sample in stroke.Samples)
                {
                    Coordinate coordinate = sample as Coordinate;
                    if (coordinate != null)
                    {
                        System.Drawing.Point point = new System.Drawing.Point((int)coordinate.XasAu, (int)coordinate.YasAu);
                        foreach (IPatternArea area in padAreas)
                        {
                            ILayout layout = area as ILayout;
                            if (layout != null)
                            {
                                System.Drawing.Rectangle rectangle = new System.Drawing.Rectangle(
                                    area.Position.LeftAsAu - 8,
                                    area.Position.TopAsAu - 8,
                                    layout.WidthAsAu,
                                    layout.HeightAsAu);

                                //HACK: to compensate for wrongly position when Tango/Touch extends the action
                                // area to the drawing area. This is done to catch input to the edges.
                                if (area is ActionArea)
                                {
                                    int hackConst = 23;
                                    rectangle.Inflate(new Size(8*hackConst, 8*hackConst));
                                }

                                //to follow implementation for the tango pad (shown from tango live viewer of note taking recording).
                                System.Drawing.Point offset = new System.Drawing.Point(
                                    layout.Location.LeftAsAu - area.Position.LeftAsAu,
                                    layout.Location.TopAsAu - area.Position.TopAsAu);

                                if (rectangle.Contains(point))
                                {
                                    point.Offset(offset);
                                    break;
                                }
                            }
                        }

                        newStroke.Samples.Add(new Coordinate((ushort)point.X, (ushort)point.Y, coordinate.Force, coordinate.Time));
                    }
                }
                _ink.Add(newStroke);
            }
	    //update ModifiedTime relate to each pages.
            _modifiedTime = DateTime.Now;
        }

        /// <summary>
        /// Removes Ink data from this container
        /// </summary>
        /// <param name="inkDataToRemove">InkData items to remove</param>
        public void RemoveStrokes(Stroke[] inkDataToRemove)
        {
            foreach (Stroke stroke in inkDataToRemove)
            {
                _ink.Remove(stroke);
            }
	    //update ModifiedTime relate to each pages.
            _modifiedTime = DateTime.Now;
        }

        /// <summary>
        /// Clear all ink data.
        /// </summary>
        public void ClearStrokes()
        {
            _ink.Clear();
            _modifiedTime = DateTime.Now;
        }
        internal DateTime ModifiedTime
        {
            get { return _modifiedTime; }
        }
        #endregion ink

        #region Mobile Paper 2 implementation
        /// <inheritdoc/>
        public Position Location
        {
            get { return _Location; }
            internal set { _Location = value; }
        }
        /// <summary>
        /// The width of the page expressed in Latice Units (LU)
        /// </summary>
        public int WidthAsAu
        {
            get { return _Width * 8; }
        }
        /// <summary>
        /// The height of the page expressed in Latice Units (LU)
        /// </summary>
        public int HeightAsAu
        {
            get { return _Height * 8; }
        }
        /// <summary>
        /// The width of the page expressed in Evmetix Diameter (AD)
        /// </summary>
        public int WidthAsAd
        {
            get { return _Width; }
            internal set { _Width = value; }
        }
        /// <inheritdoc/>
        public double Width
        {
            get { return MeasurementConverter.AdToMm(_Width); }
        }
        /// <summary>
        /// The height of the page expressed in Evmetix Diameter (AD)
        /// </summary>
        public int HeightAsAd
        {
            get { return _Height; }
            internal set { _Height = value; }
        }
        /// <inheritdoc/>
        public double Height
        {
            get { return MeasurementConverter.AdToMm(_Height); }
        }
        /// <summary>
        /// The name of the page as obtained from the XML description.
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
        #endregion
    }
}
