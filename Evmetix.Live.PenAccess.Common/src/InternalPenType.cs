/*
 * Lists pen types. ApcPen is 0 and the next four count up to 4, while ProfessionalPen is pinned to
 * 7.
 */
using System.Security.Cryptography;

namespace Evmetix.Live.PenAccess.Common
{
    public enum InternalPenType
    {
        ApcPen = 0,
        QuabenorPen,
        SpcdPen,
        LivePen2,
        TigerPen,
        /// <summary>
        /// The explicit 7 leaves 5 and 6 unassigned, and any member added after this line would get
        /// 8.
        /// </summary>
        ProfessionalPen = 7,
    }
}
