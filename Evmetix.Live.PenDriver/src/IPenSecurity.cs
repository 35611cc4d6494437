using Evmetix.Live.PenDriver.Emulator;

namespace Evmetix.Live.PenDriver
{
    /// <summary>
    /// Interface for the pens security settings
    /// </summary>
    public interface IPenSecurity
    {
        /// <summary>
        /// Returns true if pen locked
        /// </summary>
        /// <returns>true if locked</returns>
        bool IsLocked();

        /// <summary>
        /// Returns true if pen has password
        /// </summary>
        /// <returns>true if pen has password</returns>
        bool IsPasswordSet();

        /// <summary>
        /// Unlock the Pen using password
        /// </summary>
        /// <param name="password">password</param>
        void Unlock(string password);

        /// <summary>
        /// Get password hint
        /// </summary>
        /// <returns>Password hint</returns>
        string GetPasswordHint();

        /// <summary>
        /// Set password for the Pen
        /// </summary>
        /// <param name="oldPassword"></param>
        /// <param name="newPassword"></param>
        /// <param name="newPasswordHint"></param>
        void SetPassword(string oldPassword, string newPassword, string newPasswordHint);

        /// <summary>
        /// Remove password.
        /// </summary>
        /// <param name="password"></param>
        void RemovePassword(string password);
    }
}
