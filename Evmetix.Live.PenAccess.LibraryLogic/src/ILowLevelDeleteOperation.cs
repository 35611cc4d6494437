namespace Evmetix.Live.PenAccess.LibraryLogic
{
    /// <summary>
    /// Pen is capable of deleting an arbitrary data stored by the user. 
    /// </summary>
    internal interface ILowLevelDeleteOperation
    {
        /// <summary>
        /// Deletes generic stream object.
        /// </summary>
        /// <param name="id">the id of the object</param>        
        void Delete(string id);
    }
}
