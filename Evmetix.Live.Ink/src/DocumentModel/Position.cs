namespace Evmetix.Live.Ink.DocumentModel
{
  /// <summary>
  /// Defines the top/left coordinates of the through the Page Address
  /// </summary>
  public class Position
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="Position"/> structure.
    /// </summary>
    /// <param name="top">The position top coordinate.</param>
    /// <param name="left">The position left coordinate.</param>
    public Position(int top, int left)
    {
      _top = top;
      _left = left;
    }

    /// <summary>
    /// The Top coordinate given in Au
    /// </summary>
    public int TopAsAu { get { return _top * 8; } }

    /// <summary>
    /// The Left coordinate in Au
    /// </summary>
    public int LeftAsAu { get { return _left * 8; } }

    /// <summary>
    /// The Top coordinate given in Ad
    /// </summary>
    public int TopAsAd { get { return _top; } }

    /// <summary>
    /// The Left coordinate in Ad
    /// </summary>
    public int LeftAsAd { get { return _left; } }

    /// <summary>
    /// The Top Position in mm
    /// </summary>
    public double Top
    {
      get { return MeasurementConverter.AdToMm(_top); }
    }

    /// <summary>
    /// The Left Position in mm
    /// </summary>
    public double Left
    {
      get { return MeasurementConverter.AdToMm(_left); }
    }
    private int _top;
    private int _left;

  }
}
