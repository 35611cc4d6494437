/*
 * Declares an operation that creates the IPenUpgrader used for firmware upgrades.
 */
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    using Evmetix.Live.PenAccess.Common;

    internal interface IUpgradeOperation
    {
        IPenUpgrader CreateUpgrader();
    }
}
