using System;
using System.Drawing;
using Evmetix.Live.Ink.DocumentModel;

namespace Evmetix.Live.Ink.DocumentModel
{
  /// <summary>
  /// An Evmetix pattern area which is not ICR, e.g. a form, or no pattern area.
  /// </summary>
  public class UserArea : ICustomArea, IInkContainer
  {
    #region ILayout members

    /// <summary>
    /// The top position in AD.
    /// </summary>
    public Position Location
    {
      get { return _Location; }
      internal set { _Location = value; }
    }
    private Position _Location;
    /// <summary>
    /// The width in AU.
    /// </summary>
    public int WidthAsAu
    {
      get { return _Width * 8; } // Width * 1 AD * 8 AU / 1 AD
    }
    /// <summary>
    /// The height in AU.
    /// </summary>
    public int HeightAsAu
    {
      get { return _Height * 8; } // Height * 1 AD * 8 AU / 1 AD 
    }
    /// <summary>
    /// The width in AD.
    /// </summary>
    public int WidthAsAd
    {
      get { return _Width; }
      internal set { _Width = value; }
    }
    private int _Width; // in AD.

    /// <summary>
    /// The width in mm.
    /// </summary>
    public double Width
    {
      get { return MeasurementConverter.AdToMm(_Width); } // Width * 0.3 mm / 1 AD
    }

    /// <summary>
    /// The height in AD.
    /// </summary>
    public int HeightAsAd
    {
      get { return _Height; }
      internal set { _Height = value; }
    }
    private int _Height; // in AD.

    /// <summary>
    /// The height in mm.
    /// </summary>
    public double Height
    {
      get { return MeasurementConverter.AdToMm(_Height); } // Height * 0.3 mm / 1 AD 
    }

    #endregion

    #region ICustomArea members

    /// <summary>
    /// The Area name.
    /// </summary>
    public string Name
    {
      get { return _Name; }
      internal set { _Name = value; }
    }
    private string _Name;

    #endregion
  
    #region Constructors
    protected Page _page;
		public UserArea(Page ownerPage)
		{
      _page = ownerPage;
		}
    #endregion

    #region IProperties members
    /// <summary>
    /// Impementation of IProperties in a base class.
    /// </summary>
    private PropertyImpl _PropertyImpl = new PropertyImpl();
    /// <summary>
    /// Property collection (custom Name-Value pairs) of the object.
    /// </summary>
    public Property[] Properties
    {
      get { return _PropertyImpl.Properties; }
      internal set{_PropertyImpl.Properties = value;}
    }

    /// <summary>
    /// Get the property with the specified name.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns>If there is a property with the specified name it is returned, otherwise the retyurn value is null.</returns>
    public object GetProperty(string propertyName)
    {
      return _PropertyImpl.GetProperty(propertyName);
    }

    #endregion

    #region IInkContainer Members
    /// <summary>
    /// Get the stroke items of that area.
    /// </summary>
    Stroke[] _cachedStrokes = null;
    private DateTime _cachedTime = DateTime.MinValue;

    public Stroke[] StrokeItems
    {
      get
      {
        if (_cachedStrokes == null || _cachedTime != _page.ModifiedTime)
        {
          _cachedTime = _page.ModifiedTime;
          InkFilter inkFilter = new InsideRectInkFilter(new Rectangle(Location.LeftAsAu, Location.TopAsAu, WidthAsAu, HeightAsAu));
          _cachedStrokes = _page.GetStrokes(inkFilter);
        }

        return _cachedStrokes;
      }
    }
    #endregion  

  }
}
