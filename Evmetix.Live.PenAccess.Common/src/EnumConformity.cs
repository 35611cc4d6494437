namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// A singleton class for converting public enums for pen types and property ids to internal ones and vice versa.
    /// Make sure that the internal and public enums have the same number of members.
    /// </summary>
    public class EnumConformity
    {
        private static EnumConformity _instance;
        BiDictionary<InternalPenType, PenType> _penTypes = new BiDictionary<InternalPenType, PenType>();
        BiDictionary<InternalPropertyID, PropertyID> _penProperies = new BiDictionary<InternalPropertyID, PropertyID>();
        BiDictionary<InternalPenDataType, PenDataType> _penDataTypes = new BiDictionary<InternalPenDataType, PenDataType>();
        private EnumConformity()
        {
            _penTypes.Add(InternalPenType.ApcPen, PenType.LivePen1);
            _penTypes.Add(InternalPenType.LivePen2, PenType.LivePen2);
            _penTypes.Add(InternalPenType.QuabenorPen, PenType.QuabenorPen);
            _penTypes.Add(InternalPenType.TigerPen, PenType.LivePen2T);
            _penTypes.Add(InternalPenType.ProfessionalPen, PenType.LivePen2P);

            _penProperies.Add(InternalPropertyID.BluetoothAddress, PropertyID.BluetoothAddress);
            _penProperies.Add(InternalPropertyID.BtDisc, PropertyID.BtDisc);
            _penProperies.Add(InternalPropertyID.BtOn, PropertyID.BtOn);
            _penProperies.Add(InternalPropertyID.Email, PropertyID.Email);
            _penProperies.Add(InternalPropertyID.Name, PropertyID.Name);
            _penProperies.Add(InternalPropertyID.Phone, PropertyID.Phone);
            _penProperies.Add(InternalPropertyID.ProductName, PropertyID.ProductName);
            _penProperies.Add(InternalPropertyID.ShipmentMode, PropertyID.ShipmentMode);
            _penProperies.Add(InternalPropertyID.Time, PropertyID.Time);
            _penProperies.Add(InternalPropertyID.WakeUpTime, PropertyID.WakeUpTime);
            _penProperies.Add(InternalPropertyID.LeftHand, PropertyID.LeftHand);
            _penProperies.Add(InternalPropertyID.LicenseKey, PropertyID.LicenseKey);
            _penProperies.Add(InternalPropertyID.Hardware, PropertyID.Hardware);
            _penProperies.Add(InternalPropertyID.ApplicationSoftware, PropertyID.ApplicationSoftware);
            _penProperies.Add(InternalPropertyID.ParameterSoftware, PropertyID.ParameterSoftware);
            _penProperies.Add(InternalPropertyID.CustomizationSoftware, PropertyID.CustomizationSoftware);
            _penProperies.Add(InternalPropertyID.EncryptionEnabled, PropertyID.EncryptionEnabled);

            _penDataTypes.Add(InternalPenDataType.Pgc1x, PenDataType.Pgc1x);
            _penDataTypes.Add(InternalPenDataType.Pgc20, PenDataType.Pgc20);
            _penDataTypes.Add(InternalPenDataType.Stf2x, PenDataType.Stf2x);
            _penDataTypes.Add(InternalPenDataType.Binary, PenDataType.Binary);
            _penDataTypes.Add(InternalPenDataType.EncryptedStf2x, PenDataType.EncryptedStf2x);
        }

        /// <summary>
        /// Get the singleton instance.
        /// </summary>
        public static EnumConformity Singleton
        {
            get { return _instance ?? (_instance = new EnumConformity()); }
        }

        /// <summary>
        /// Get corresponding public pen type.
        /// </summary>
        /// <param name="type">The private pen type to be mapped agains the corresponding public one</param>
        public PenType ConformsTo(InternalPenType type)
        {
            return _penTypes[type];
        }

        /// <summary>
        /// Get corresponding private pen type.
        /// </summary>
        /// <param name="type">The public pen type to be mapped agains the corresponding private one</param>
        public InternalPenType ConformsTo(PenType type)
        {
            return _penTypes[type];
        }

        /// <summary>
        /// Gets corresponding public property id.
        /// </summary>
        /// <param name="id">The private property id to be mapped against the public one.</param>
        public PropertyID ConformsTo(InternalPropertyID id)
        {
            return _penProperies[id];
        }

        /// <summary>
        /// Gets corresponding private property id.
        /// </summary>
        /// <param name="id">The public property id to be mapped against the private one.</param>
        public InternalPropertyID ConformsTo(PropertyID id)
        {
            return _penProperies[id];
        }

        /// <summary>
        /// Gets corresponding public pen data type.
        /// </summary>
        /// <param name="dataType">The private pen data type to be mapped against the public one.</param>
        public PenDataType ConformsTo(InternalPenDataType dataType)
        {
            return _penDataTypes[dataType];
        }

        /// <summary>
        /// Gets corresponding private pen data type.
        /// </summary>
        /// <param name="dataType">The public pen data type to be mapped agains the private one.</param>
        public InternalPenDataType ConformsTo(PenDataType dataType)
        {
            return _penDataTypes[dataType];
        }

    }
}
