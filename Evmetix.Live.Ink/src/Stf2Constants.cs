namespace Evmetix.Live.Ink {
    public enum ConversionOptions {
        NoOptions = 0,
        IgnoreUtilityPidgets = 1
    }

    public enum PenPropertyID {
        PenSoftwareVersion,
        DasDiff,
        SystemTime,
        PgcVersion,
        PenBrand,
        ProtocolVersion,
        UserName,
        UserEmail,
        UserMobilePhone,
        ManufacturerData
    }

    /// <summary>
    /// The Different possible Stf2BlockIds as defined in the STF2 specification.
    /// </summary>
    public enum Stf2BlockIds {
        /// <summary>
        /// The header block ID
        /// </summary>
        HeaderId = 0x00,
        /// <summary>
        /// Sub block / capacitiv count block ID
        /// </summary>
        CapCountId = 0x01,
        /// <summary>
        /// Sub block / logical stroke id
        /// </summary>
        AbsoluteLogicalStrokeId = 0x02,
        /// <summary>
        /// Sub block / logical stroke relative block id
        /// </summary>
        RelativeLogicalStrokeId = 0x03,
        /// <summary>
        /// Sub block / set time block id.
        /// </summary>
        TimeSetId = 0x04,
        /// <summary>
        /// Sub block / decoding error block id.
        /// </summary>
        ErrorId = 0x05,
        /// <summary>
        /// Error sub block / critical battery id 
        /// </summary>
        BatteryCriticalId = 0x06,
        /// <summary>
        /// Error sub block/ transfer time block id
        /// </summary>
        PenTransferTime = 0x07
    }

    /// <summary>
    /// The different possible Stf2LogicalStrokeSubBlockIds as defined in the STF2 specifications.
    /// </summary>
    public enum Stf2LogicalStrokeSubBlockIds {
        /// <summary>
        /// Logical Stroke sub block Absolut block id
        /// </summary>
        AbsoluteId = 0x00,
        /// <summary>
        /// Logical Stroke sub block block id
        /// </summary>
        s8s16 = 0x01,
        /// <summary>
        /// Logical Stroke sub block block id
        /// </summary>
        s4 = 0x02,
        /// <summary>
        /// Logical Stroke sub block block id
        /// </summary>
        NoCoord = 0x03,
        /// <summary>
        /// Logical Stroke sub block block id
        /// </summary>
        SensorCommunicationFailure = 0x04,
        /// <summary>
        /// Logical Stroke sub block no coord before coord block id
        /// </summary>
        NoCoordBeforeCoord = 0x05,
        /// <summary>
        /// Logical stroke sub block / pidget enter block id
        /// </summary>
        PidgetEnter = 0x06,
        /// <summary>
        /// Logical stroke sub block / pidget exit block id
        /// </summary>
        PidgetExit = 0x07
    }

    /// <summary>
    /// The possible different strokes formats
    /// </summary>
    public enum StrokesFormat {
        STF2X,
        PGC11
    }
}
