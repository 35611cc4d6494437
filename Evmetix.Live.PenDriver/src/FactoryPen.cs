/*
 * Reads the pen's info.json over the connection it was given, copies the identity into the base
 * properties and then builds the model-specific pen that matches the product id. The chosen type
 * is created by reflection through its non-public constructor taking a FactoryPen, which receives
 * this instance.
 */
using System;
using System.Collections.Generic;
using Evmetix.Live.Common;
using Evmetix.Live.Common.Json.Ares;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;

using Evmetix.Live.PenDriver;
using Evmetix.Live.PenDriver.Exceptions;
using CPB = Evmetix.Live.Common.Ape.Exceptions;

namespace Evmetix.Live.PenDriver
{
    internal class FactoryPen : Pen
    {
        /// <summary>
        /// Maps product ids to pen classes. Every listed id gives LivePen2 except 0x704 (LivePen2P)
        /// and 0x710 (LivePen2T), and an id outside the table, such as 0x70A, is rejected by
        /// CreatePen.
        /// </summary>
        static Dictionary<int, Type> _penTypes = new Dictionary<int, Type>()
        {
            {0x700, typeof(LivePen2)},
            {0x701, typeof(LivePen2)},
            {0x702, typeof(LivePen2)},
            {0x703, typeof(LivePen2)},
            {0x704, typeof(LivePen2P)},
            {0x705, typeof(LivePen2)},
            {0x706, typeof(LivePen2)},
            {0x707, typeof(LivePen2)},
            {0x708, typeof(LivePen2)},
            {0x709, typeof(LivePen2)},
            {0x710, typeof(LivePen2T)}
        };

        internal FactoryPen(IPenSource communicationSource, ICommandFactory factory) : base(communicationSource, factory) { }

        internal FactoryPen(Pen pen) : base(pen) { }

        /// <summary>
        /// Needs a connected pen, since Get refuses a disconnected one. Errors from Get or from
        /// parsing propagate to the caller, and the returned pen is a new object to whose
        /// constructor this instance is passed.
        /// </summary>
        internal Pen CreatePen()
        {
            MemoryStream objIdMemory;

            Info info;
            Stream stream;

            try
            {
                Logger.Info(_debugId, "Reading pen identity parameters.");

                objIdMemory = Get("info.json");

                if (objIdMemory != null)
                {
                     stream = objIdMemory;

                     info = JsonDeserializer.ReadInfoStream(objIdMemory);

                     Logger.Info(this._debugId, "Pen identity parameters read. VID = " + info.vid + " PID = " + info.pid + " FW Version = "
                        + info.fwVersion + " Pen ID = " + info.id + " Total Memory = " + info.totalMem + " Bluetooth address = " + info.btAddr + " Error = " + info.error);

                    // These are set before the product id check, so even a rejected pen leaves its
                    // id, vendor, product and firmware on this instance.
                    Id = new PenId(info.id);
                    VendorId = info.vid;
                    ProductId = info.pid;
                    FirmwareVersion = info.fwVersion;

                }
                else
                {
                    Logger.Warn(this._debugId, "Bad Pen Configuration! Missing info.json data.");
                    throw new Evmetix.Live.Common.Ape.Exceptions.ProtocolException("Bad Pen Configuration! Missing info.json data.");
                }
            }
            catch(Exception)
            {
                throw;
            }

            if (!_penTypes.ContainsKey(ProductId))
            {
                Logger.Warn(this._debugId, string.Format("Pen pid: {0} is not supported", ProductId));
                throw new Live.PenDriver.Exceptions.UnexpectedException(" Unexpected failure pen not supported");
            }

            var requestedType = _penTypes[ProductId];

            // GetConstructor returns null when the type has no non-public instance constructor
            // taking exactly a FactoryPen, and the Invoke call then fails with
            // NullReferenceException.
            var ci = requestedType.GetConstructor(
                BindingFlags.Instance | BindingFlags.NonPublic, null,
                new[] { typeof(FactoryPen) }, null
                );

            return ci.Invoke(new[] { this }) as Pen;
        }
    }
}
