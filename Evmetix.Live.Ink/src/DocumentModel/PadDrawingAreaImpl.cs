/*
 * Builds a drawing area from one drawing area read from a pad document. It copies the name, the
 * location, the size in AD units and the properties, then wraps each user area as a custom area on
 * the same page.
 */
using System.Collections.Generic;

namespace Evmetix.Live.Ink.DocumentModel
{
    internal class PadDrawingAreaImpl : DrawingArea
    {
        internal PadDrawingAreaImpl(Page page, Evmetix.nPadReader.DrawingArea padDrawingArea) : base(page)
        {
            this.Name = padDrawingArea.Name;
            // Position takes top first and left second.
            this.Location = new Position(padDrawingArea.Position.Top, padDrawingArea.Position.Left);
            this.WidthAsAd = padDrawingArea.Bounds.Width;
            this.HeightAsAd = padDrawingArea.Bounds.Height;
            this.Properties = DocumentModel.PadPropertyImpl.InitializeProperties(padDrawingArea.Properties).ToArray();
            this.Position = new Position(padDrawingArea.Bounds.Top, padDrawingArea.Bounds.Left);

            //user areas - is what we call custom areas (ICustomArea)
            List<ICustomArea> userAreas = new List<ICustomArea>();
            foreach (Evmetix.nPadReader.UserArea userArea in padDrawingArea.UserAreas)
            {
                userAreas.Add(new DocumentModel.PadUserAreaImpl(page,userArea));
            }
            // The Areas setter appends to the existing list, so it is assigned only once here.
            this.Areas = userAreas.ToArray();
        }
    }
}
