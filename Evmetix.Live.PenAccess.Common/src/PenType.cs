namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// Pen type
    /// </summary>
    public enum PenType
    {
        /// <summary>
        /// Evmetix LivePen
        /// </summary>
        LivePen1,

        /// <summary>
        /// Quabenor pen
        /// </summary>
        QuabenorPen,

        /// <summary>
        /// Symbol SPCD pen
        /// </summary>
        SpcdPen,
        LivePen2,
        LivePen2T,
        LivePen3C,
        LivePen3D,
        LivePen2P,
        /// <summary>
        /// Live Product Code 700 series pen
        /// </summary>
        AP701,
        /// <summary>
        /// Live pen 800 series
        /// </summary>
        AP801,
        /// <summary>
        /// Live Product Code 700 series pen supporting T mode
        /// </summary>
        AP701C,
        /// <summary>
        /// Live Product Code 700 series Kitty pen
        /// </summary>
        AP701K,
        /// <summary>
        /// Live Product Code 700 series pen
        /// </summary>
        AP701M,
        /// <summary>
        /// Live Product Code 700 series Kitty pen supporting T mode
        /// </summary>
        AP702,
        ATHENA,
        AX3,
        AX4,
        CAPPS,
        CONVERGENCE,
        ConvergencePen,
        ENTERPRISE,
        EVMETIX_DOT,
        EVMETIX_DOT_GROUPMASTER,
        EnterprisePen,
        GALILEO,
        Galileo,
        PROFESSIONAL,
        Professional,
        TD50_Tiger,
        TIGER,
        ULTIMATE,
        ULTIMATE_FINGER,
        ULTIMATE_K,
        ULTIMATE_LARGE_MEMORY,
        ULTIMATE_M
    }
}
