using Evmetix.Live.Ink.DocumentModel;

namespace Evmetix.Live.Ink.DocumentModel
{
	/// <summary>
	/// A Button Area of a DotPaper page.
	/// </summary>
	public class PaperControl : ICustomArea, IInkContainer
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
			get{ return ""; }
		}

		#endregion

	
		#region IInkContainer Members
    /// <summary>
    /// Get the stroke items of that area.
    /// </summary>
		public Stroke[] StrokeItems
		{
			get{ return null; }
		}
		#endregion

    #region IProperties Members

    public Property[] Properties
    {
      get { return null; }
    }

    public object GetProperty(string propertyName)
    {
      return null;
    }
    #endregion
  }


}
