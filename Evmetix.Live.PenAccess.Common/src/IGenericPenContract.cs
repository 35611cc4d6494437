/*
 * Defines the WCF contract for a single pen: identity, strokes and pages, memory, properties, PIN
 * and power-off interval, password locking, certificates and signing keys, low-level data, errors
 * and connection details. IProgressCallback is the callback contract, so the binding must be
 * duplex, and the service can call PenProgressing on the client while a request runs.
 * SubscribeForEvents and UnsubscribeFromEvents are inherited as one-way operations. Every
 * operation declared here lists ServiceFault as a fault contract, so a client should expect
 * FaultException<ServiceFault> from any of them.
 */
using System.ServiceModel;

namespace Evmetix.Live.PenAccess.Common
{
    /// <summary>
    /// A client proxy must supply an IProgressCallback instance, for example through a
    /// DuplexChannelFactory, or the channel cannot be created.
    /// </summary>
    [ServiceContract(CallbackContract=typeof(IProgressCallback))]
    public interface IGenericPenContract : IEventContainerContract
    {
        [OperationContract, FaultContract(typeof(ServiceFault))]
        string GetID();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        InternalPenType GetPenType();

        /// <summary>
        /// Returns every stroke as an array. GetSpecifiedStrokes narrows the result to the given
        /// address strings.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        InternalPenData[] GetStrokes();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void RemoveStrokes();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        InternalPenData[] GetSpecifiedStrokes(string[] addresses);

        /// <summary>
        /// Takes an array of addresses, so one call can remove several pages.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        void RemovePage(string[] addresses);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        string[] GetPageList();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        int GetBatteryStatus();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        bool IsEmulated();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        long GetTotalMemory();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        long GetUsedMemory();

        /// <summary>
        /// Properties are addressed by InternalPropertyID, so GetProperty(InternalPropertyID.Time)
        /// reads the entry with value 1.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        PenProperty GetProperty(InternalPropertyID propertyId);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void SetProperty(InternalPropertyID propertyId, PenProperty property);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        long GetVID();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        long GetPID();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        string GetFirmwareVersion();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        string CreateUpgrader();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        string GetPin();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void SetPin(string pinCode);

        /// <summary>
        /// The interval is in seconds, as the SetOffInterval parameter name says.
        /// GetOffSupportedValues lists the int values a caller can pass.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        int GetOffInterval();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void SetOffInterval(int seconds);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        int[] GetOffSupportedValues();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        bool IsLocked();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        bool IsPasswordSet();

        /// <summary>
        /// Unlock, RemovePassword and SetPassword each take the current password as a plain string.
        /// SetPassword also takes a hint, which GetPasswordHint returns.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        void Unlock(string password);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        string GetPasswordHint();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void SetPassword(string oldPassword, string newPassword, string newPasswordHint);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void RemovePassword(string password);

        /// <summary>
        /// The RSA public key arrives as separate exponent and modulus byte arrays, alongside the
        /// certificate information and a digital signature.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        void InstallCertificate(CertificateInformation info, byte[] rsaExponentBuffer, byte[] rsaModulusBuffer, byte[] digitalSignature);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        CertificateInformation GetCertificateInfo();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void ClearCertificate();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        bool HasSigningKey();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void InstallSigningKey(RSAParametersHolder key);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void ClearSigningKey();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        bool HasCertificateAuthenticator();

        /// <summary>
        /// Takes both the old and the new authenticator, so replacing one requires presenting the
        /// previous value.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        void InstallCertificateAuthenticator(byte[] oldCertificateAuthenticator,
                                                    byte[] newCertificateAuthenticator);


        /// <summary>
        /// Same id-keyed get/set/delete trio as in the emulated pen contract.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        byte[] GetLowLevelData(string id);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void SetLowLevelData(string id, byte[] data);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void DeleteLowLevelData(string id);

        [OperationContract, FaultContract(typeof(ServiceFault))]
        void FactoryReset();

        /// <summary>
        /// GetError returns the PEN_ERROR value and GetPenSpecificError returns a ulong code.
        /// Recover also returns a PEN_ERROR.
        /// </summary>
        [OperationContract, FaultContract(typeof(ServiceFault))]
        PEN_ERROR GetError();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        ulong GetPenSpecificError();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        PEN_ERROR Recover();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        uint GetPort();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        uint GetHub();

        [OperationContract, FaultContract(typeof(ServiceFault))]
        ConnectionType GetConnectionType();
    }
}
