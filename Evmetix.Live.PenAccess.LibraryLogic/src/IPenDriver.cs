/*
 * Declares the driver contract that the library logic talks to. It covers events for a pen
 * connecting, disconnecting or sending a notification, an initialization step, listing of real and
 * emulator pens, transfer speed control, and creating and removing emulator pens.
 */
using System;
using System.Timers;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenDriver;
namespace Evmetix.Live.PenAccess.LibraryLogic
{
    internal delegate void PenConnectedDelegate(BasicPen pen);
    internal delegate void PenDisconnectedDelegate(BasicPen pen);
    internal delegate void SpecificPenNotifyDelegate(NotifyType type, BasicPen pen, string data);

    internal interface IPenDriver
    {
        event PenConnectedDelegate PenConnected;
        event PenConnectedDelegate PenDisconnected;
        event SpecificPenNotifyDelegate PenNotify;
        bool Initialized { get; }
        /// <summary>
        /// Reports success as the bool and passes an exception out through error.
        /// </summary>
        bool Initialize(out Exception error);
        BasicPen[] EnumeratePens();
        BasicPen[] EnumerateEmulatorPens();
        void SetTransferSpeed(double transferSpeed);
        double GetTransferSpeed();
        BasicPen CreateEmulatorPen(InternalPenType type);
        void RemoveEmulatorPen(BasicPen pen);
    }
}
