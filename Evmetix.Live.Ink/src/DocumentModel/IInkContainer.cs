namespace Evmetix.Live.Ink.DocumentModel {
    /// <summary>
    /// Represents an item that stores a set of strokes as child elements. Specializes the Container pattern.
    /// </summary>
    public interface IInkContainer {
        /// <summary>The child strokes associated with this item.</summary>
        Stroke[] StrokeItems { get; }
    }
}
