/*
 * Generic factory contract that builds an object of the chosen pen type from a URL string.
 */
using System.Diagnostics.CodeAnalysis;

using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.Client
{
    interface IFactory<PenTypeToOperate>
    {
        PenTypeToOperate CreatePen(string url);
    }

}
