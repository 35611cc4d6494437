/*
 * Declares the notification callback: device number, payload kind, payload bytes and a pointer
 * parameter.
 */
using Evmetix.Live.PenAccess.Common;
using System;

namespace Evmetix.Live.PenAccess.Client
{
    internal delegate void PenEventsPenNotificationCallback(Int32 device, PenNotificationType type, byte[] data, IntPtr param);
}
