namespace Evmetix.GenericPenInterfaces
{
    /// <summary>
    /// Interface that represents the password feature of a pen.
    /// </summary>
    public interface IPenPassword
    {
        /// <summary>
        /// Gets a value indicating whether the pen is in lockdown waiting for the correct password.
        /// </summary>
        /// <returns><code>True</code> if locked; otherwise <code>false</code></returns>
        bool IsLocked();

        /// <summary>
        /// Gets a value indicating whether a password has been set for the pen.
        /// </summary>
        /// <returns><code>True</code> if a password is set; otherwise <code>false</code></returns>
        bool IsPasswordSet();

        /// <summary>
        /// Unlocks the pen with the given password.
        /// </summary>
        /// <param name="password">Password for the pen</param>
        void Unlock(string password);

        /// <summary>
        /// Gets the password hint used by the host to recover password protected pen.
        /// </summary>
        /// <returns>Password hint</returns>
        string GetPasswordHint();

        /// <summary>
        /// Sets a new password for the pen.
        /// </summary>
        /// <param name="oldPassword">The current password for the pen. Set null or empty if there is no password</param>
        /// <param name="newPassword">The new password for the pen</param>
        /// <param name="newPasswordHint">The password hint used by the host to recover password protected pen</param>
        void SetPasswordData(string oldPassword, string newPassword, string newPasswordHint);

        /// <summary>
        /// Removes the password from the pen.
        /// </summary>
        /// <param name="password">The password for the pen. Set null or empty if there is no password</param>
        void RemovePasswordData(string password);
    }
}
