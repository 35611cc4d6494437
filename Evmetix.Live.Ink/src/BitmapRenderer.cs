using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Evmetix.Live.Ink.DocumentModel;

namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Class for rendering samples or strokes to a bitmap.
    /// </summary>
    public class BitmapRenderer
    {
        private Color _strokeColor = Color.DarkBlue;
        private double _strokeThickness = 0.1; // mm
        private double _pixelsPerMm = 3.78;
        private PointF _offset = new PointF(0.0f, 0.0f); // mm
        private const float _curveTension = 0.5f;
        private const int _defaultBitmapSize = 10; // pixels

        private Bitmap _bitmap;
        private Graphics _graphics;
        private Pen _pen;
        private Brush _brush;
        private Coordinate _lastCoordinate;

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// The bitmap currently rendered to.
        /// </summary>
        public Bitmap Bitmap
        {
            get { return _bitmap; }
            set
            {
                _bitmap = value;
                InitGraphicsObjects(_bitmap, _strokeColor, _strokeThickness);
            }
        }
        /// <summary>
        /// The bitmap currently rendered to, converted to a WPF friendly format.
        /// </summary>
        public BitmapSource BitmapSource
        {
            get
            {
                BitmapSource bitmapSource;
                IntPtr bitmapHandle = _bitmap.GetHbitmap();

                try
                {
                    bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(bitmapHandle, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
                catch (Win32Exception e)
                {
                    Logger.Error("An exception was caught when trying to convert bitmap from GDI to WPF format.", e);
                    bitmapSource = null;
                }
                finally
                {
                    BitmapRenderer.DeleteObject(bitmapHandle);
                }

                return bitmapSource;
            }
        }
        /// <summary>
        /// The color of the stroke when rendered.
        /// </summary>
        public Color StrokeColor
        {
            get
            {
                return _strokeColor;
            }
            set
            {
                _strokeColor = value;
                _pen.Dispose();
                _pen = new Pen(_strokeColor, MmToPixels(_strokeThickness));
                _brush.Dispose();
                _brush = new SolidBrush(_strokeColor);
            }
        }
        /// <summary>
        /// The thickness of the stroke in millimeters.
        /// </summary>
        public double StrokeThickness
        {
            get
            {
                return _strokeThickness;
            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException("The stroke thickness can't be zero or negative.");
                }
                _strokeThickness = value;
                _pen.Dispose();
                _pen = new Pen(_strokeColor, MmToPixels(_strokeThickness));
            }
        }
        /// <summary>
        /// Number of pixels per millimeter for the rendered image.
        /// </summary>
        public double PixelsPerMm
        {
            get
            {
                return _pixelsPerMm;
            }
            set
            {
                _pixelsPerMm = value;
                _pen.Dispose();
                _pen = new Pen(_strokeColor, MmToPixels(_strokeThickness));
            }
        }
        /// <summary>
        /// Offset in millimeters where the upper left corner of the image should be drawn.
        /// </summary>
        public PointF Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
            }
        }

        /// <summary>
        /// Constructor that sets up a default bitmap.
        /// </summary>
        public BitmapRenderer()
            : this(new Bitmap(_defaultBitmapSize, _defaultBitmapSize))
        {
        }
        /// <summary>
        /// Constructor that uses the specified bitmap.
        /// </summary>
        /// <param name="bitmap"></param>
        public BitmapRenderer(Bitmap bitmap)
        {
            _bitmap = bitmap;
            InitGraphicsObjects(_bitmap, _strokeColor, _strokeThickness);
        }

        /// <summary>
        /// Renders a sample.
        /// </summary>
        /// <param name="sample"></param>
        public void Render(Sample sample)
        {
            Coordinate coordinateSample = sample as Coordinate;
            if (coordinateSample != null)
            {
                Coordinate newCoordinate = coordinateSample;

                if (_lastCoordinate == null)
                {
                    _lastCoordinate = newCoordinate;
                    return;
                }

                PointF p1 = new PointF(MmToPixels(_lastCoordinate.X + _offset.X), MmToPixels((float)_lastCoordinate.Y + _offset.Y));
                PointF p2 = new PointF(MmToPixels(newCoordinate.X + _offset.X), MmToPixels(newCoordinate.Y + _offset.Y));

                _graphics.DrawLine(_pen, p1, p2);
                _lastCoordinate = newCoordinate;
            }
        }
        /// <summary>
        /// Indicates that the pen was lifted and should not consider the last pen down position.
        /// </summary>
        public void PenUp()
        {
            _lastCoordinate = null;
        }
        /// <summary>
        /// Renders a stroke.
        /// </summary>
        /// <param name="stroke"></param>
        public void Render(Stroke stroke)
        {
            List<PointF> coordList = GetCoordinateSamples(stroke.Samples);

            if (coordList.Count > 0)
            {
                float dotRadius = MmToPixels(_strokeThickness) / 2;

                // Draw first point.
                _graphics.FillEllipse(_brush, coordList[0].X - dotRadius, coordList[0].Y - dotRadius, dotRadius * 2, dotRadius * 2);

                if (coordList.Count > 1)
                {
                    _graphics.DrawCurve(_pen, coordList.ToArray(), _curveTension);

                    // Draw last point.
                    _graphics.FillEllipse(_brush, coordList[coordList.Count - 1].X - dotRadius,
                        coordList[coordList.Count - 1].Y - dotRadius, dotRadius * 2, dotRadius * 2);
                }
            }
        }
        /// <summary>
        /// Renders all strokes in the collection.
        /// </summary>
        /// <param name="strokeCollection"></param>
        public void Render(ICollection<Stroke> strokeCollection)
        {
            foreach (Stroke stroke in strokeCollection)
            {
                Render(stroke);
            }
        }
        /// <summary>
        /// Renders the background image of the specified page.
        /// </summary>
        /// <param name="page"></param>
        /// <param name="pageBackgroundImage"></param>
        public void Render(Page page, Image pageBackgroundImage)
        {
            if (pageBackgroundImage == null)
            {
                return;
            }

            RectangleF boundingBox = new RectangleF(
                MmToPixels(page.Position.Left + _offset.X),
                MmToPixels(page.Position.Top + _offset.Y),
                MmToPixels(page.Width),
                MmToPixels(page.Height));
            _graphics.DrawImage(pageBackgroundImage, boundingBox);
        }
        /// <summary>
        /// Gets the bounding rectangle in mm of the specified coordinates, relative to the global image coordinate system.
        /// </summary>
        /// <param name="coord1"></param>
        /// <param name="coord2"></param>
        /// <returns></returns>
        public RectangleF GetBoundingBox(Coordinate coord1, Coordinate coord2)
        {
            RectangleF boundingBox = new RectangleF();
            boundingBox.X = (float)Math.Min(coord1.X, coord2.X);
            boundingBox.Width = (float)Math.Max(coord1.X, coord2.X) - boundingBox.X;
            boundingBox.Y = (float)Math.Min(coord1.Y, coord2.Y);
            boundingBox.Height = (float)Math.Max(coord1.Y, coord2.Y) - boundingBox.Y;

            boundingBox.Offset(_offset);
            boundingBox.Inflate((float)_strokeThickness, (float)_strokeThickness);

            return boundingBox;
        }
        /// <summary>
        /// Gets the bounding rectangle in mm of the specified stroke, relative to the global image coordinate system.
        /// </summary>
        /// <param name="stroke"></param>
        /// <returns></returns>
        public RectangleF GetBoundingBox(Stroke stroke)
        {
            double left = double.MaxValue;
            double top = double.MaxValue;
            double right = 0;
            double bottom = 0;

            foreach (Sample s in stroke.Samples)
            {
                if (s is Coordinate)
                {
                    Coordinate coord = (Coordinate)s;

                    left = Math.Min(coord.X, left);
                    top = Math.Min(coord.Y, top);
                    right = Math.Max(coord.X, right);
                    bottom = Math.Max(coord.Y, bottom);
                }
            }

            RectangleF boundingBox = new RectangleF((float)left, (float)top, (float)(right - left), (float)(bottom - top));
            boundingBox.Offset(_offset);
            boundingBox.Inflate((float)_strokeThickness, (float)_strokeThickness);

            return boundingBox;
        }
        /// <summary>
        /// Gets the bounding rectangle in mm of all strokes in the specified collection, relative to the global image coordinate system.
        /// </summary>
        /// <param name="strokeCollection"></param>
        /// <returns></returns>
        public RectangleF GetBoundingBox(ICollection<Stroke> strokeCollection)
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;

            RectangleF strokeBoundingBox;

            foreach (Stroke stroke in strokeCollection)
            {
                strokeBoundingBox = GetBoundingBox(stroke);

                left = Math.Min(strokeBoundingBox.X, left);
                top = Math.Min(strokeBoundingBox.Y, top);
                right = Math.Max(strokeBoundingBox.Right, right);
                bottom = Math.Max(strokeBoundingBox.Bottom, bottom);
            }

            return new RectangleF(left, top, right - left, bottom - top);
        }
        /// <summary>
        /// Converts a value in millimeter to in pixels.
        /// </summary>
        /// <param name="mm"></param>
        /// <returns></returns>
        public float MmToPixels(double mm)
        {
            return (float)(mm * _pixelsPerMm);
        }
        /// <summary>
        /// Converts a bounding box in millimeter to pixels, and pads it with two pixels on each size.
        /// </summary>
        /// <param name="boundingBoxMm"></param>
        /// <returns></returns>
        public RectangleF MmToPixels(RectangleF boundingBoxMm)
        {
            RectangleF boundingBox = new RectangleF(MmToPixels(boundingBoxMm.X), MmToPixels(boundingBoxMm.Y), MmToPixels(boundingBoxMm.Width), MmToPixels(boundingBoxMm.Height));
            boundingBox.Inflate(2.0f, 2.0f);
            return boundingBox;
        }
        /// <summary>
        /// Sets up correct tools for rendering onto the specified bitmap.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="color"></param>
        /// <param name="thickness"></param>
        private void InitGraphicsObjects(Bitmap bitmap, Color color, double thickness)
        {
            if (_graphics != null) _graphics.Dispose();
            _graphics = Graphics.FromImage(bitmap);
            _graphics.SmoothingMode = SmoothingMode.HighQuality;
            if (_pen != null) _pen.Dispose();
            _pen = new Pen(color, MmToPixels(thickness));
            if (_brush != null) _brush.Dispose();
            _brush = new SolidBrush(color);
        }
        /// <summary>
        /// Collects all samples of type Coordinate skipping duplicate in sequence.
        /// </summary>
        /// <param name="samples"></param>
        /// <returns></returns>
        private List<PointF> GetCoordinateSamples(List<Sample> samples)
        {
            List<PointF> coordinates = new List<PointF>();
            PointF? lastPoint = null;

            foreach (Sample s in samples)
            {
                if (s is Coordinate)
                {
                    Coordinate coordSample = (Coordinate)s;
                    PointF currentPoint = new PointF(MmToPixels(coordSample.X), MmToPixels(coordSample.Y));
                    currentPoint.X += MmToPixels(_offset.X);
                    currentPoint.Y += MmToPixels(_offset.Y);

                    if (!lastPoint.HasValue || lastPoint.Value != currentPoint)
                    {
                        coordinates.Add(currentPoint);
                    }

                    lastPoint = currentPoint;
                }
            }

            return coordinates;
        }

    }
}
