namespace Evmetix.GenericPenInterfaces
{
    /// <summary>
    /// Interface that represents the properties feature of pen.
    /// </summary>
    public interface IPenProperties
    {
        /// <summary>
        /// Gets a pen property.
        /// </summary>
        /// <param name="propertyId">Property Id</param>
        /// <returns>An instance representing a property type</returns>
        object GetProperty(int propertyId);
    }
}
