namespace Evmetix.Live.Ink.DocumentModel {
    /// <summary>
    /// Represents an item that occupies an area on the logical page, which is also registered as a pattern element
    /// area, and thus counts towards area coverage. Also, this kind of area triggers a pen down event when the pen
    /// is within the area. Implements the Presence pattern.
    /// </summary>
    public interface IPatternArea {
        /// <summary>The name of the area given by the pidget file. Eg.: check box name.</summary>
        string Name { get; }

        /// <summary>TopLeftPosition on logical page.</summary>
        Position Position { get; }
    }
}
