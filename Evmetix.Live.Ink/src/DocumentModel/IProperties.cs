namespace Evmetix.Live.Ink.DocumentModel {
    /// <summary>
    /// Describes any form of object properties. Based on the Properties pattern.
    /// </summary>
    public interface IProperties {
        /// <summary>List of property names.</summary>
        Property[] Properties { get; }

        /// <summary>Get a property value.</summary>
        /// <param name="propertyName">The property name.</param>
        /// <returns>The applicable instance for the property or null if the value is not available.</returns>
        object GetProperty( string propertyName );
    }
}
