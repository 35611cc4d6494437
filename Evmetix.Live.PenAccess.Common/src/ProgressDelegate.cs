namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// Takes an int percentage, the same shape as IProgressCallback.PenProgressing.
    /// </summary>
    public delegate void ProgressDelegate(int percentage);
}
