namespace Evmetix.Live.Ink
{
    /// <summary>
    /// Base class for all pen samples.
    /// </summary>
    public abstract class Sample
    {
        /// <summary>
        /// Constructor for a sample.
        /// </summary>
        protected Sample()
        {
        }
    }
}
