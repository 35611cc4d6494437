/*
 * Collects the fixed file names, JSON and binary, by which pen objects such as info, status,
 * settings, strokes, display image and firmware are named.
 */
using System;

namespace Evmetix.Live.Common
{
    /// <summary>
    /// Because these strings are const, they are copied into callers at compile time, so changing
    /// one means rebuilding the code that uses it.
    /// </summary>
    public static class PenObjects
    {
        public const String TraceDataFile = "trace.bin";
        public const String StrokeFile = "strokes.stf2";
        public const String InfoFile = "info.json";
        public const String StatusFile = "status.json";
        public const String SettingsFile = "settings.json";
        public const String BitmapBinFile = "display.bin";
        public const String FwBinFile = "fw.bin";
        public const String CommandFile = "command.json";
        public const String SupportFile = "support.json";
        public const String CertificateAuthenticatorFile = "ca.json";
        public const String EncrypKeyFile = "encryptkey.json";
        public const String PasswordFile = "pwd.json";
    }
}
