namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// Pen Button
    /// </summary>
    public enum PenButton
    {
        btnBarrel,
        btnErase,
        BACK,
        NEXT
    }
}
