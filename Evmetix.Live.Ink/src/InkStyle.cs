using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Evmetix.Live.Ink
{
  /// <summary>
  /// Representation of an imaginary pen to be used when rendering and strokes are read from a document.
  /// </summary>
  public class InkStyle
  {
    /// <summary>
    /// Intializes a new style with default values.
    /// </summary>
    public InkStyle()
    {
      InkColor = DefaultColor;
      InkWidth = DefaultWidth;
    }
    /// <summary>
    /// Initializes a new style with the specified values.
    /// </summary>
    /// <param name="color">Specifies the color or the stroke.</param>
    /// <param name="width">Specifies the width of the stroke.</param>
    public InkStyle(Color color, byte width)
    {
      InkColor = color;
      InkWidth = width;
    }
    /// <summary>
    /// Return a default stlye
    /// </summary>
    public static InkStyle Default
    {
      get
      {
        return new InkStyle { InkColor = DefaultColor, InkWidth = DefaultWidth };
      }
    }
    /// <summary>
    /// Get the color of the style.
    /// </summary>
    public Color InkColor { get; set; }
    /// <summary>
    /// Get the width of the style.
    /// </summary>
    public byte InkWidth { get; set; }
    /// <summary>
    /// Returns default color of Evmetix Digital Pen (BT 2.2): R = 41, G = 0, B = 139.
    /// </summary>
    private static readonly Color DefaultColor = Color.FromArgb(41, 0, 139);
    /// <summary>
    /// Returns default thinkess of Evmetix Digital Pen (BT 2.2): thinkest.
    /// </summary>
    private static readonly byte DefaultWidth = 1;

    #region Private Methods
    /// <summary>
    /// Check if the specified styleStroke is a Color or Thinkness stroke.
    /// Update the style accordinly.
    /// </summary>
    /// <param name="styleStroke"></param>
    internal void UpdateStyle(Stroke styleStroke)
    {
      var page = styleStroke.PageAddress;
      if (page.Shelf == 0) //Book catalog, not used
        return;
      if (page.Shelf == 1)//Color style
      {
        int x = 0;
        int y = 0;
        if (findStyleActiveAreaHit(styleStroke.Samples, ref x, ref y))
        {
          var color = GetColorFromPageCoordinates(page.Book, page.Page, x, y);
          InkColor = color;
        }
      }
      else if (page.Shelf == 2)//Thinkness style
      {
        int x = 0;
        int y = 0;
        if (findStyleActiveAreaHit(styleStroke.Samples, ref x, ref y))
        {
          uint settingId = GetSettingIdFromPageCoordinates(page.Book, page.Page, x, y);
          if (settingId < 256)
          {
            const int tempDivider = 8;
            byte thinkness = (byte)(settingId / tempDivider);
            if (thinkness == 0)
              thinkness = 1;
            InkWidth = thinkness; //Change thinkness
          }
        }
      }
    }
    #region Style Sheet Helpers
    /// <summary>
    /// Finds the first coordinate that hits an active area and returns its AD position.
    /// </summary>
    /// <param name="smpls"></param>
    /// <param name="xCoord"></param>
    /// <param name="yCoord"></param>
    /// <returns></returns>
    private static bool findStyleActiveAreaHit(List<Sample> smpls, ref int xCoord, ref int yCoord)
    {
      foreach (var smpl in smpls)
      {
        if (smpl is Coordinate)
        {
          //Take the first coordinate that has hit one of tre active areas
          xCoord = (int)((Coordinate)smpl).XasAd;
          yCoord = (int)((Coordinate)smpl).YasAd;
          if (isActiveAreaHit(xCoord, yCoord))
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Tests if the AD point falls and active area
    /// </summary>
    /// <param name="xCoord"></param>
    /// <param name="yCoord"></param>
    /// <returns></returns>
    private static bool isActiveAreaHit(int xCoord, int yCoord)
    {
      int x = 0;
      int y = 0;
      bool returnVal = false;

      x = (xCoord - 32) % 254;
      y = (yCoord - 32) % 127;
      // Check Color style Active area 1
      if (x >= 24 && x <= 37 && y >= 57 && y <= 70)
      {
        returnVal = true;
      }
      // Check Color style Active area 2
      else if (x >= 86 && x <= 112 && y >= 51 && y <= 77)
      {
        returnVal = true;
      }
      // Check Thinkess style
      else if (x >= 161 && x <= 197 && y >= 46 && y <= 82)
      {
        returnVal = true;
      }
      return returnVal;
    }
    /// <summary>
    /// Returns the color based on the style sheet page and the coordinate hit.
    /// </summary>
    /// <param name="book"></param>
    /// <param name="page"></param>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    private static System.Drawing.Color GetColorFromPageCoordinates(int book, int page, int x, int y)
    {
      uint colorSettingId = GetSettingIdFromPageCoordinates(book, page, x, y);
      Color retColor = GetColorFromSettingId(colorSettingId);
      return retColor;
    }
    /// <summary>
    /// Returns a settingId instance based on dots coordinates
    /// </summary>
    /// <returns></returns>
    private static uint GetSettingIdFromPageCoordinates(int book, int page, int x, int y)
    {
      x = (x - 32) / 254;
      y = (y - 32) / 127;

      //-------------
      // SPECIFICATION
      // Bit 17-20 Book = (Decimal - 10894). In decimal – first style sheets book number is 10894.
      // Bit 11-16 Page = (Decimal - 42).        In decimal – first style sheets page number, is 42.
      // Bit 05-10 Dot Y = Payload token, Range 0-63. Y coordinate for active area. (first two from pattern, next four from payload).
      // Bit 00-04 Dot X = Payload token, Range 0-31. X coordinate for active area. (two last from payload).        
      BitArray colorSettingId = new BitArray(0);  // Integer supports 32 bits.
      colorSettingId.SetBits(17, 20, (UInt64)book);
      colorSettingId.SetBits(11, 16, (UInt64)page);
      colorSettingId.SetBits(5, 10, (UInt64)y);
      colorSettingId.SetBits(0, 4, (UInt64)x);

      return (uint)colorSettingId.Value;
    }
    /// <summary>
    /// Returns a Color instance based on a setting id.
    /// </summary>
    /// <param name="setting"></param>
    /// <returns></returns>
    private static System.Drawing.Color GetColorFromSettingId(uint setting)
    {
      BitArray settingIdBitArray = new BitArray(setting);
      byte colorB = (byte)(settingIdBitArray.GetBits(0, 6) << 1);
      byte colorG = (byte)(settingIdBitArray.GetBits(7, 13) << 1);
      byte colorR = (byte)(settingIdBitArray.GetBits(14, 20) << 1);
      return System.Drawing.Color.FromArgb(colorR, colorG, colorB);
    }

    #endregion
    #endregion
  }
}
