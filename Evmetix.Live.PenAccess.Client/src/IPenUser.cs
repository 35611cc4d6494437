namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// A holder of pens from the pen store; each user gets and returns its own pens.
    /// </summary>
    public interface IPenUser
    {
    }
}
