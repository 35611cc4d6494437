/*
 * Turns a page read from a pad document into a Page. It rejects a null source, copies the address,
 * background image name, location, size and properties, and then builds one drawing area for each
 * source drawing area and one action area for each pidget. Each area keeps a reference to this
 * page, so its StrokeItems are filtered from this page's ink.
 */
using System.Collections.Generic;

namespace Evmetix.Live.Ink.DocumentModel
{
    /// <summary>
    /// Implements a page that originates from a pad paper document
    /// </summary>
    class PadPageImpl : Page
    {
        internal PadPageImpl(Evmetix.nPadReader.Page padPage)
        {
            // The check comes first because every following line reads from padPage.
            if (padPage == null)
            {
                throw new InvalidParameterException("Page cannot be null");
            }
            this.Address = new PageAddress(padPage.PageAddress);
            this.BackgroundImage = padPage.LayoutImage;
            this.Location = new Position(padPage.Position.Top, padPage.Position.Left);
            this.WidthAsAd = padPage.Bounds.Width;
            this.HeightAsAd = padPage.Bounds.Height;
            this.Position = new Position(padPage.Bounds.Top,padPage.Bounds.Left);
            this.Name = padPage.Name;
            this.Properties = PadPropertyImpl.InitializeProperties(padPage.Properties).ToArray();

            //add drawing area
            List<IPatternArea> padDrawingAreas = new List<IPatternArea>();
            List<IPatternArea> padActionAreas = new List<IPatternArea>();
            foreach (Evmetix.nPadReader.DrawingArea padDrawingArea in padPage.DrawingAreas)
            {
                // Passing this from inside the constructor lets each area reach the page's ink and
                // its ModifiedTime later.
                padDrawingAreas.Add(new PadDrawingAreaImpl(this, padDrawingArea));
            }
            foreach (Evmetix.nPadReader.Pidget padPidget in padPage.Pidgets)
            {
                padActionAreas.Add(new PadActionAreaImpl(this,padPidget));
            }
            // The DrawingAreas and ActionAreas setters append to lists that start empty, so each
            // one is assigned only once.
            this.DrawingAreas = padDrawingAreas.ToArray();
            this.ActionAreas = padActionAreas.ToArray();
        }



    }
}
