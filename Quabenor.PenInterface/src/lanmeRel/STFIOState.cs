namespace lanmeRel
{
    /// <summary>
    /// Struct holding the current state of STFIO
    /// </summary>
    internal struct STFIOState
    {
        public int stfptr;		/* Position in actual STF file		*/
        public int cache_bits;	/* Position in I/O cache buffer		*/
        public ulong cache;			/* I/O cache buffer					*/

        public static bool operator ==(STFIOState me, STFIOState other)
        {
            if (me.stfptr != other.stfptr) return false;
            if (me.cache_bits != other.cache_bits) return false;
            return true;
        }

        public static bool operator !=(STFIOState me, STFIOState other)
        {
            return !(me == other);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            STFIOState other = (STFIOState)obj;
            return this == other;
        }

        public override int GetHashCode()
        {
            return 0;
        }
    }
}
