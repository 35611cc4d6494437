/*
 * Builds a user area from a PAD reader area, copying its name, position, AD width and height, and
 * properties onto the base UserArea tied to the owning page.
 */
using Evmetix.Live.Ink.DocumentModel;
using System.Linq;

namespace Evmetix.Live.Ink.DocumentModel
{
    internal class PadUserAreaImpl : UserArea
    {
        internal PadUserAreaImpl(Page page, nPadReader.UserArea padUserArea)
            :base(page)
        {
            this.Name = padUserArea.Name;
            // Position takes top first and then left, matching the order used here.
            this.Location = new Position(padUserArea.Position.Top, padUserArea.Position.Left);
            this.WidthAsAd = padUserArea.Bounds.Width;
            this.HeightAsAd = padUserArea.Bounds.Height;
            this.Properties = PadPropertyImpl.InitializeProperties(padUserArea.Properties).ToArray();            
        }        
    }
}
