using System.IO;
using System.Runtime.Serialization.Json;

namespace Evmetix.Live.Common.Json.Ares
{
    /// <summary>
    /// This class provides methods for converting serializable objects
    /// of type Info, Status, Settings, Command, Ca, EncryptionKey, Pwd or UnlockPwd to memory streams.
    /// </summary>
    class JsonSerializer
    {
        /// <summary>
        /// Converts an object of type info to a serialized MemoryStream object.
        /// </summary>
        /// <param name="aresInfo">An object of type Info.</param>
        /// <returns>Serialized object of type info.</returns>
        public static MemoryStream CreateInfoStream(Info aresInfo)
        {
            MemoryStream result = new MemoryStream();

            DataContractJsonSerializer aresIdSerializer = new DataContractJsonSerializer(typeof(Info));
            aresIdSerializer.WriteObject(result, aresInfo);
            result.Position = 0;

            return result;
        }

        /// <summary>
        /// Converts an object of type status to a serialized MemoryStream object.
        /// </summary>
        /// <param name="aresStatus">An object of type Status.</param>
        /// <returns>Serialized object of type status.</returns>
        public static MemoryStream CreateStatusStream(Status aresStatus)
        {
            MemoryStream result = new MemoryStream();

            DataContractJsonSerializer aresStatusSerializer = new DataContractJsonSerializer(typeof(Status));
            aresStatusSerializer.WriteObject(result, aresStatus);
            result.Position = 0;

            return result;
        }

        

        /// <summary>
        /// Converts an object of type settings to a serialized MemoryStream object.
        /// </summary>
        /// <param name="aresSettings">An object of type Settings.</param>
        /// <returns>Serialized object of type settings.</returns>
        public static MemoryStream CreateSettingsStream(Settings aresSettings)
        {
            MemoryStream result = new MemoryStream();

            DataContractJsonSerializer aresSettingsSerializer = new DataContractJsonSerializer(typeof(Settings));
            aresSettingsSerializer.WriteObject(result, aresSettings);
            result.Position = 0;

            return result;
        }

        /// <summary>
        /// Converts an object of type command to a serialized MemoryStream object.
        /// </summary>
        /// <param name="aresCommand">An object of type Command.</param>
        /// <returns>Serialized object of type command.</returns>
        public static MemoryStream CreateCommandStream(Command aresCommand)
        {
            MemoryStream result = new MemoryStream();

            DataContractJsonSerializer aresCommandSerializer = new DataContractJsonSerializer(typeof(Command));
            aresCommandSerializer.WriteObject(result, aresCommand);
            result.Position = 0;

            return result;
        }

        /// <summary>
        /// Converts an object of type Ca to a serialized MemoryStream object.
        /// </summary>
        /// <param name="encryption">An object of type Ca.</param>
        /// <returns>Serialized object of type Ca.</returns>
        public static MemoryStream CreateCertificateAuthenticatorStream(Ca encryption)
        {
            MemoryStream result = new MemoryStream();

            DataContractJsonSerializer aresCertificateAuthenticatorSerializer = new DataContractJsonSerializer(typeof(Ca));
            aresCertificateAuthenticatorSerializer.WriteObject(result, encryption);
            result.Position = 0;

            return result;
        }

        /// <summary>
        /// Converts an object of type EncryptionKey to a serialized MemoryStream object.
        /// </summary>
        /// <param name="aresEncryptionKey">An object of type EncryptionKey.</param>
        /// <returns>Serialized object of type EncryptionKey.</returns>
        public static MemoryStream CreateEncryptionKeyStream(EncryptionKey aresEncryptionKey)
        {
            MemoryStream result = new MemoryStream();

            DataContractJsonSerializer aresEncryptionKeySerializer = new DataContractJsonSerializer(typeof(EncryptionKey));
            aresEncryptionKeySerializer.WriteObject(result, aresEncryptionKey);
            result.Position = 0;

            return result;
        }

        /// <summary>
        /// Converts an object of type Ca to a serialized MemoryStream object.
        /// </summary>
        /// <param name="aresCa">An object of type Ca.</param>
        /// <returns>Serialized object of type Ca.</returns>
        public static MemoryStream CreateCAStream(Ca aresCa)
        {
            MemoryStream result = new MemoryStream();

            DataContractJsonSerializer aresCaSerializer = new DataContractJsonSerializer(typeof(Ca));
            aresCaSerializer.WriteObject(result, aresCa);
            result.Position = 0;

            return result;
        }

        /// <summary>
        /// Converts an object of type Pwd to a serialized MemoryStream object.
        /// </summary>
        /// <param name="password">An object of type Pwd.</param>
        /// <returns>Serialized object of type Pwd.</returns>
        public static MemoryStream CreatePwdStream(Pwd password)
        {
            MemoryStream result = new MemoryStream();

            DataContractJsonSerializer aresCaSerializer = new DataContractJsonSerializer(typeof(Pwd));
            aresCaSerializer.WriteObject(result, password);
            result.Position = 0;

            return result;
        }

        /// <summary>
        /// Converts an object of type UnlockPwd to a serialized MemoryStream object.
        /// </summary>
        /// <param name="password">An object of type UnlockPwd.</param>
        /// <returns>Serialized object of type UnlockPwd.</returns>
        public static MemoryStream CreateUnlockPwdStream(UnlockPwd password)
        {
            MemoryStream result = new MemoryStream();

            DataContractJsonSerializer aresCaSerializer = new DataContractJsonSerializer(typeof(UnlockPwd));
            aresCaSerializer.WriteObject(result, password);
            result.Position = 0;

            return result;
        }
    }
}
