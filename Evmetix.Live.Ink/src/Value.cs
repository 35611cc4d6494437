/*
 * Pairs a stored object with a Type tag that is never checked against it. ToShort and ToLong
 * unbox, so the object must be exactly a boxed short or long, and ToString, ToShort and ToLong
 * throw on a null object.
 */
using System;

namespace Evmetix.Live.Ink {
    public class Value {
        private Type type;
        private object value;

        public Value( Type type, object value ) {
            this.type = type;
            this.value = value;
        }

        /// <summary>
        /// The copy shares the same object reference, so a mutable object such as a byte array is
        /// shared by both.
        /// </summary>
        public Value( Value value ) {
            this.type = value.Type;
            this.value = value.value;
        }

        public override string ToString() {
            return value.ToString();
        }

        public short ToShort() {
            return (short)value;
        }

        public long ToLong() {
            return (long)value;
        }

        public byte[] ToByteArray() {
            return (byte[])value;
        }

        public Type Type {
            get {
                return type;
            }
        }

        public object Object {
            get {
                return value;
            }
        }
    }
}
