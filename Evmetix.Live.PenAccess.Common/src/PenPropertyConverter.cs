/*
 * Converts pen property values between CLR objects and tagged byte arrays. Each InternalPropertyID
 * maps to the CLR type its value must have; a caller looks that type up with GetPropertyType and
 * passes it with the value to ObjectToPenProperty, which checks assignability and dispatches to a
 * Create method that sets the tag and encodes the bytes. Reading goes back through
 * PenPropertyToObject, which switches on the tag and calls the matching decoder, and each decoder
 * throws ArgumentException when the tag does not match it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace Evmetix.Live.PenAccess.Common
{
    internal static class PenPropertyConverter
    {
        /// <summary>
        /// Gives the expected CLR type for each property id. Type.GetType with these core type
        /// names resolves to the mscorlib types, so the results compare equal to typeof(string),
        /// typeof(bool) and so on in ObjectToPenProperty.
        /// </summary>
        private readonly static Dictionary<InternalPropertyID, Type> propertyDictionary = new Dictionary <InternalPropertyID, Type>
        {
            { InternalPropertyID.Name, Type.GetType("System.String")},
            {InternalPropertyID.BtOn, Type.GetType("System.Boolean")},
            {InternalPropertyID.BtDisc, Type.GetType("System.Boolean")},
            {InternalPropertyID.ShipmentMode, Type.GetType("System.Boolean")},
            {InternalPropertyID.Time, Type.GetType("System.DateTime")},
            {InternalPropertyID.Phone, Type.GetType("System.String")},
            {InternalPropertyID.Email, Type.GetType("System.String")},
            {InternalPropertyID.ProductName, Type.GetType("System.String")},
            {InternalPropertyID.WakeUpTime, Type.GetType("System.Int32")},
            {InternalPropertyID.BluetoothAddress, Type.GetType("System.String")},
            {InternalPropertyID.LeftHand, Type.GetType("System.Boolean")},
            {InternalPropertyID.LicenseKey, Type.GetType("System.Byte[]")},
            {InternalPropertyID.Hardware, Type.GetType("System.String")},
            {InternalPropertyID.ApplicationSoftware, Type.GetType("System.String")},
            {InternalPropertyID.ParameterSoftware, Type.GetType("System.String")},
            {InternalPropertyID.CustomizationSoftware, Type.GetType("System.String")},
            {InternalPropertyID.EncryptionEnabled, Type.GetType("System.Boolean")}
        };

        /// <summary>
        /// Throws KeyNotFoundException for an id not listed in propertyDictionary.
        /// </summary>
        public static Type GetPropertyType(InternalPropertyID propertyId)
        {
            return propertyDictionary[propertyId];
        }

        public static PenProperty CreateBoolProperty(bool val)
        {
            var property = new PenProperty();
            property.PropertyType = PropertyType.BoolProperty;
            // BitConverter encodes a bool as a single byte, 1 for true and 0 for false.
            property.Data = BitConverter.GetBytes(val);
            return property;
        }

        public static PenProperty CreateStringProperty(string val)
        {
            var property = new PenProperty();
            property.PropertyType = PropertyType.StringProperty;
            // Plain UTF-8 bytes with no length prefix or terminator; a null string makes GetBytes
            // throw ArgumentNullException.
            property.Data = System.Text.UTF8Encoding.UTF8.GetBytes(val);
            return property;
        }

        public static PenProperty CreateIntProperty(int val)
        {
            var property = new PenProperty();
            property.PropertyType = PropertyType.IntProperty;
            // Four bytes in the machine's byte order, so 1 becomes 01 00 00 00 on a little-endian
            // host.
            property.Data = BitConverter.GetBytes(val);
            return property;
        }

        public static PenProperty CreateDateTimeProperty(DateTime val)
        {
            var property = new PenProperty();
            property.PropertyType = PropertyType.DateTimeProperty;
            // Only the eight-byte tick count is stored, so DateTime.Kind is lost and the decoded
            // value has Kind Unspecified.
            property.Data = BitConverter.GetBytes(val.Ticks);
            return property;
        }
        public static PenProperty CreateByteArrayProperty(byte[] array)
        {
            var property = new PenProperty();
            property.PropertyType = PropertyType.ByteArray;
            // The caller's array is stored by reference, so later changes to it show in the
            // property.
            property.Data = array;
            return property;
        }
        public static bool PenPropertyToBool(PenProperty property)
        {
            if (property.PropertyType != PropertyType.BoolProperty)
            {
                throw new ArgumentException("Bool property was expected.");
            }
            // Reads only the first byte, and any nonzero byte decodes as true; empty Data makes
            // BitConverter throw.
            return BitConverter.ToBoolean(property.Data, 0);
        }

        public static string PenPropertyToString(PenProperty property)
        {
            if(property.PropertyType != PropertyType.StringProperty)
            {
                throw new ArgumentException();
            }
            return UTF8Encoding.UTF8.GetString(property.Data);
        }

        public static int PenPropertyToInt(PenProperty property)
        {
            if (property.PropertyType != PropertyType.IntProperty)
            {
                throw new ArgumentException();
            }
            // Reads the first four bytes; Data shorter than four bytes makes BitConverter throw
            // ArgumentException.
            return BitConverter.ToInt32(property.Data, 0);
        }

        public static DateTime PenPropertyToDateTime(PenProperty property)
        {
            if (property.PropertyType != PropertyType.DateTimeProperty)
            {
                throw new ArgumentException("DateTime property was expected.");
            }
            long ticks = BitConverter.ToInt64(property.Data, 0);
            // A tick count outside DateTime's range throws ArgumentOutOfRangeException.
            return new DateTime(ticks);
        }

        public static byte[] PenPropertyToByteArray(PenProperty property)
        {
            if (property.PropertyType != PropertyType.ByteArray)
            {
                throw new ArgumentException("Byte array property was expected.");
            }
            // Returns the stored array itself, not a copy of it.
            return property.Data;
        }

        /// <summary>
        /// Dispatches on the tag so callers get a boxed int, bool, string, DateTime or byte array
        /// without knowing the type in advance.
        /// </summary>
        public static object PenPropertyToObject(PenProperty property)
        {
            switch (property.PropertyType)
            {
                case PropertyType.IntProperty: return PenPropertyToInt(property);
                case PropertyType.BoolProperty: return PenPropertyToBool(property);
                case PropertyType.StringProperty: return PenPropertyToString(property);
                // LongProperty has no decoder here and is rejected just like an unknown tag.
                case PropertyType.LongProperty: throw new ArgumentException();
                case PropertyType.DateTimeProperty: return PenPropertyToDateTime(property);
                case PropertyType.ByteArray: return PenPropertyToByteArray(property);
                default: throw new ArgumentException();
            }
        }

        /// <summary>
        /// Encodes by the declared type, not by obj's runtime type. For example,
        /// GetPropertyType(WakeUpTime) gives Int32, so passing 5 yields an IntProperty of four
        /// bytes, while passing a string for it fails the assignability check.
        /// </summary>
        public static PenProperty ObjectToPenProperty(Type type, object obj)
        {
            // obj must be non-null, since GetType is called on it before the check.
            if (!type.IsAssignableFrom(obj.GetType()))
            {
                throw new ArgumentException("The objects is not assignable");
            }

            // Types are compared for exact equality, so an assignable type not matched in this
            // chain, such as Int64, falls through to the final ArgumentException.
            if (type == Type.GetType("System.String"))
            {
                return CreateStringProperty((string)(obj as string));
            }
            else if (type == Type.GetType("System.DateTime"))
            {
                return CreateDateTimeProperty((DateTime)obj);
            }
            else if (type == Type.GetType("System.Boolean"))
            {
                return CreateBoolProperty((bool)obj);
            }
            else if (type == Type.GetType("System.Int32"))
            {
                return CreateIntProperty((int)obj);
            }
            else if (type == Type.GetType("System.Byte[]"))
            {
                return CreateByteArrayProperty((byte[])obj);
            }
            throw new ArgumentException("Wrong type was specified.");
        }
    }
}
