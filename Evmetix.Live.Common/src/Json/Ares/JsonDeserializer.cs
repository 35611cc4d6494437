using System.IO;
using System.Runtime.Serialization.Json;

namespace Evmetix.Live.Common.Json.Ares
{
    internal class JsonDeserializer
    {
        /// <summary>
        /// Deserializes an stream of type info to an object of type Info.
        /// </summary>
        /// <param name="idStream">Serialized info object.</param>
        /// <returns>A deserialized object of type Info.</returns>
        public static Info ReadInfoStream(MemoryStream idStream)
        {
            Info result = null;
            idStream.Position = 0;
            DataContractJsonSerializer aresIdSerializer = new DataContractJsonSerializer(typeof(Info));

            result = (Info)aresIdSerializer.ReadObject(idStream);

            return result;
        }

        /// <summary>
        /// Deserializes an stream of type status to an object of type Status.
        /// </summary>
        /// <param name="statusStream">Serialized status object.</param>
        /// <returns>A deserialized object of type Status.</returns>
        public static Status ReadStatusStream(MemoryStream statusStream)
        {
            Status result = null;
            statusStream.Position = 0;
            DataContractJsonSerializer aresStatusSerializer = new DataContractJsonSerializer(typeof(Status));

            result = (Status)aresStatusSerializer.ReadObject(statusStream);

            return result;
        }

        /// <summary>
        /// Deserializes an stream of type settings to an object of type Settings.
        /// </summary>
        /// <param name="settingsStream">Serialized settings object.</param>
        /// <returns>A deserialized object of type Settings.</returns>
        public static Settings ReadSettingsStream(Stream settingsStream)
        {
            settingsStream.Position = 0;
            DataContractJsonSerializer aresSerializer = new DataContractJsonSerializer(typeof(Settings));
            return (Settings)aresSerializer.ReadObject(settingsStream);
        }

        /// <summary>
        /// Deserializes an stream of type command to an object of type Command.
        /// </summary>
        /// <param name="commandStream">Serialized command object.</param>
        /// <returns>A deserialized object of type Command.</returns>
        public static Command ReadCommandStream(Stream commandStream)
        {
            commandStream.Position = 0;
            DataContractJsonSerializer aresSerializer = new DataContractJsonSerializer(typeof(Command));
            return (Command)aresSerializer.ReadObject(commandStream);
        }

        /// <summary>
        /// Deserializes an stream of type Ca to an object of type Ca.
        /// </summary>
        /// <param name="encryptionStream">Serialized Ca object.</param>
        /// <returns>A deserialized object of type Ca.</returns>
        public static Ca ReadCertificateAuthenticatorStream(Stream encryptionStream)
        {
            encryptionStream.Position = 0;
            DataContractJsonSerializer aresSerializer = new DataContractJsonSerializer(typeof(Ca));
            return (Ca)aresSerializer.ReadObject(encryptionStream);
        }

        /// <summary>
        /// Deserializes an stream of type EncryptionKey to an object of type EncryptionKey.
        /// </summary>
        /// <param name="encryptionStream">Serialized EncryptionKey object.</param>
        /// <returns>A deserialized object of type EncryptionKey.</returns>
        public static EncryptionKey ReadEncryptionKeyStream(Stream encryptionStream)
        {
            encryptionStream.Position = 0;
            DataContractJsonSerializer aresSerializer = new DataContractJsonSerializer(typeof(EncryptionKey));
            return (EncryptionKey)aresSerializer.ReadObject(encryptionStream);
        }

        /// <summary>
        /// Deserializes an stream of type Ca to an object of type Ca.
        /// </summary>
        /// <param name="caStream">Serialized Ca object.</param>
        /// <returns>A deserialized object of type Ca.</returns>
        public static Ca ReadCaStream(Stream caStream)
        {
            caStream.Position = 0;
            DataContractJsonSerializer aresSerializer = new DataContractJsonSerializer(typeof(Ca));
            return (Ca)aresSerializer.ReadObject(caStream);
        }

        /// <summary>
        /// Deserializes an stream of type Pwd to an object of type Pwd.
        /// </summary>
        /// <param name="pwdStream">Serialized Pwd object.</param>
        /// <returns>A deserialized object of type Pwd.</returns>
        public static Pwd ReadPwdStream(Stream pwdStream)
        {
            pwdStream.Position = 0;
            DataContractJsonSerializer aresSerializer = new DataContractJsonSerializer(typeof(Pwd));
            return (Pwd)aresSerializer.ReadObject(pwdStream);
        }

        /// <summary>
        /// Deserializes an stream of type UnlockPwd to an object of type UnlockPwd.
        /// </summary>
        /// <param name="pwdStream">Serialized UnlockPwd object.</param>
        /// <returns>A deserialized object of type UnlockPwd.</returns>
        public static UnlockPwd ReadUnlockPwdStream(Stream pwdStream)
        {
            pwdStream.Position = 0;
            DataContractJsonSerializer aresSerializer = new DataContractJsonSerializer(typeof(UnlockPwd));
            return (UnlockPwd)aresSerializer.ReadObject(pwdStream);
        }
    }
}
