/*
 * Holds a pen serial string together with its BasicPen wrapper, as two public, mutable fields set
 * by the constructor.
 */
using System;

using Evmetix.GenericPenInterfaces;

namespace Evmetix.Live.PenAccess.LibraryLogic
{
    class SerialGenericPenPair
    {
        public String PenSerial;
        public BasicPen BasicPen;

        public SerialGenericPenPair(String serial, BasicPen basicPen)
        {
            this.PenSerial = serial;
            this.BasicPen = basicPen;
        }
    }
}
