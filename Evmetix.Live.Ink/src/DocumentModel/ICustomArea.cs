namespace Evmetix.Live.Ink.DocumentModel {

    /// <summary>
    /// Represents an item that occupies an area on the logical page, but isn't a pattern element area and
    /// therefore not counted towards area coverage. Also, this kind of area doesn't provide a pen down event when the pen
    /// is within the area. Implements the Presence pattern.
    /// </summary>
    public interface ICustomArea {
        /// <summary>The name of the area given by the pidget file. Eg.: check box name.</summary>
        string Name { get; }

    }
}
