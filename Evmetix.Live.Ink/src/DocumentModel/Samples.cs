namespace Evmetix.Live.Ink.DocumentModel
{
	/// <summary>
	/// A PidgetEnter sample marks the entry to a pidget.
	/// </summary>
	public class PidgetEnter : Sample
	{
    /// <summary>
    /// The Pidget id
    /// </summary>
    public ushort PidgetId { get; set; }
  }

	/// <summary>
	/// A PidgetExit sample marks the exit from a pidget.
	/// </summary>
	public class PidgetExit : Sample
	{
	}
}
