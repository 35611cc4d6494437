/*
 * Validates a value meant for a pen property by comparing its runtime type with a fixed table that
 * maps each listed property id to one expected type.
 */
using System;
using System.Collections.Generic;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    static class PenPropertyChecker
    {
        public static void CheckPropertyType(PropertyID propertyId, Object value)
        {
            // The match must be exact, so a boxed int passes for PROGRESS_STATE but a long such as
            // 5L throws PAF_INVALIDPARAMETER. A null value throws NullReferenceException, and an
            // id missing from the table throws KeyNotFoundException.
            if (value.GetType() != propertyDictionary[propertyId])
            {
                throw new PenException(PEN_ERROR.PAF_INVALIDPARAMETER);
            }
        }

        /// <summary>
        /// Built once when the class is first used. Type.GetType resolves these names from the core
        /// library, including "System.Byte[]" for the byte array expected by BATTERY.
        /// </summary>
        private static Dictionary<PropertyID, Type> propertyDictionary = new Dictionary<PropertyID, Type>()
        {
            {PropertyID.BTHARDWARE_ADDRESS_STR, Type.GetType("System.String")},
            {PropertyID.CONNECTED, Type.GetType("System.Boolean")},
            {PropertyID.POWERED_ON, Type.GetType("System.Boolean")},
            {PropertyID.CURRENT_FW_VERSION, Type.GetType("System.String")},
            {PropertyID.DFU_MODE, Type.GetType("System.Boolean")},
            {PropertyID.LAST_CONNECTED, Type.GetType("System.DateTime")},
            {PropertyID.NAME, Type.GetType("System.String")},
            {PropertyID.PEN_ID, Type.GetType("System.String")},
            {PropertyID.PEN_TYPE, Type.GetType("System.String")},
            {PropertyID.PROGRESS_STATE, Type.GetType("System.Int32")},
            {PropertyID.SOFTDEVICE_CID, Type.GetType("System.String")},
            {PropertyID.UPGRADE_AVAILABLE, Type.GetType("System.Boolean")},
            {PropertyID.BATTERY, Type.GetType("System.Byte[]")},
            {PropertyID.TRANSPORT_TYPE, Type.GetType("System.String")},
            {PropertyID.PEN_COLOR, Type.GetType("System.String")},
            {PropertyID.PEN_INTERFACE, Type.GetType("System.String")},
            {PropertyID.DIE_NUMBER, Type.GetType("System.String")},
            {PropertyID.SELF_DECRYPTION, Type.GetType("System.Boolean")},
            {PropertyID.FIRMWARE_UPGRADE_SUPPORT, Type.GetType("System.Boolean")},
            {PropertyID.CONTROLLED_BATTERY_CHARGING, Type.GetType("System.Boolean")},
            {PropertyID.ACCURATE_BATTERY_LEVEL, Type.GetType("System.Boolean")}
        };
    }
}
