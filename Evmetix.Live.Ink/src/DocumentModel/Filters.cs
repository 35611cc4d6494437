using Evmetix.Live.Ink.DocumentModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evmetix.Live.Ink.DocumentModel
{
  /// <summary>
  /// Base abstract class for ink data filters.
  /// </summary>
  public abstract class InkFilter
  {
    /// <summary>
    /// Returns true if Stroke is accepted
    /// </summary>
    /// <param name="stroke"></param>
    /// <returns></returns>
    public abstract bool AcceptStroke(Stroke stroke);

    internal virtual Stroke[] FilterInk(Stroke[] inkItemsToFilter)
    {
      List<Stroke> returnStroke = new List<Stroke>();
      foreach (var inkItem in inkItemsToFilter)
      {
        if (AcceptStroke(inkItem))
        {
          returnStroke.Add(inkItem);
        }
      }
      return returnStroke.ToArray();
    }
  }
  /// <summary>
  /// Ink filter with rectangle as a filtering attribute.
  /// </summary>
  public class BelongsRectInkFilter : InkFilter
  {
    /// <summary>
    /// Specifies the rectangle data filter.
    /// </summary>
    protected System.Drawing.Rectangle _rect;
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="rect">Rectangle parameter value.</param>
    public BelongsRectInkFilter(System.Drawing.Rectangle rect)
    {
      _rect = rect;
    }
    /// <summary>
    /// The test if point or strokes belongs to the rectangle.
    /// </summary>
    /// <param name="stroke">Point, Stroke or other data object.</param>
    /// <returns>True if point or stroke belongs to the rectangle, false otherwise.</returns>
    public override bool AcceptStroke(Stroke stroke)
    {
      foreach (var x in stroke.Samples.OfType<Coordinate>())
      {
        if (_rect.Contains((int)x.XasAu, (int)x.YasAu))
        {
          return true; // if contains any sample then belongs to ther rectangle
        }
      }
      return false;
    }
  }
  /// <summary>
  /// Ink filter with rectangle as a filtering attribute.
  /// </summary>
  public class InsideRectInkFilter : BelongsRectInkFilter
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="rect">Rectangle parameter value.</param>
    public InsideRectInkFilter(System.Drawing.Rectangle rect)
      : base(rect)
    {
    }
    /// <summary>
    /// The test if point or strokes belongs to the rectangle.
    /// </summary>
    /// <param name="stroke">Point, Stroke or other data object.</param>
    /// <returns>True if point or stroke belongs to the rectangle, false otherwise.</returns>
    public override bool AcceptStroke(Stroke stroke)
    {
      return _rect.Contains(stroke.GetBoundingRectAsAu());
    }
  }
  /// <summary>
  /// Ink filter with time frame as a filtering attribute.
  /// </summary>
  public class BelongsTimeFrameInkFilter : InkFilter
  {
    private ulong _timeStartFrame;
    private ulong _timeEndFrame;
    /// <summary>
    /// Initializing constructor.
    /// </summary>
    /// <param name="timeStartFrame">Start time frame.</param>
    /// <param name="timeEndFrame">End time frame.</param>
    public BelongsTimeFrameInkFilter(ulong timeStartFrame, ulong timeEndFrame)
    {
      _timeStartFrame = timeStartFrame;
      _timeEndFrame = timeEndFrame;
    }
    /// <summary>
    /// The test if point or strokes belongs to the time frame.
    /// </summary>
    /// <param name="stroke">Point, Stroke or other data object.</param>
    /// <returns>True if point or stroke belongs to the time frame. false otherwise.</returns>
    public override bool AcceptStroke(Stroke stroke)
    {
      var start = stroke.Samples.First() as Coordinate;
      var end = stroke.Samples.Last() as Coordinate;
      return start.Time > _timeStartFrame && end.Time < _timeEndFrame;
    }
  }
}
