namespace Evmetix.Live.Ink.DocumentModel {
    /// <summary>
    /// Describes the layout of an object, its size and location. Implements the Layout pattern.
    /// </summary>
    public interface ILayout {
        /// <summary>The position on the logical page.</summary>
        Position Location { get; }

        /// <summary>Width of the item on the logical page in AU.</summary>
        int WidthAsAu { get; }
        /// <summary>Height of the item on the logical page in AU.</summary>
        int HeightAsAu { get; }
        /// <summary>Width of the item on the logical page in mm.</summary>
        int WidthAsAd { get; }
        /// <summary>Height of the item on the logical page in mm.</summary>
        int HeightAsAd { get; }
        /// <summary>Width of the item on the logical page in mm.</summary>
        double Width { get; }
        /// <summary>Height of the item on the logical page in mm.</summary>
        double Height { get; }
    }
}
