namespace Evmetix.Live.PenAccess.Client
{
    using Evmetix.Live.PenAccess.Common;
    using System;

    /// <summary>
    /// Manages the pen license through the pen library.
    /// </summary>
    public class LicenseManager
    {
        int _penManager = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseManager"/> class.
        /// </summary>
        public LicenseManager()
        {
            var penLibErrorCode = InternalCAPI.PenLibraryCreatePenManager(out _penManager);

            if (penLibErrorCode != NativePAFError.PENLIBRARY_API_OK)
            {
                Console.WriteLine("Failed to initialize pen manager (service might be stopped...), error code: {0}",
                    penLibErrorCode);

                PAFLogger.Error(string.Format("Failed to initialize pen manager (service might be stopped...), error code: {0}",
                    penLibErrorCode));

                return;
            }

            penLibErrorCode = InternalCAPI.PenLibraryInitPenManager(_penManager);

            if (penLibErrorCode != NativePAFError.PENLIBRARY_API_OK)
            {
                Console.WriteLine("Failed to initialize pen manager (service might be stopped...), error code: {0}",
                    penLibErrorCode);

                PAFLogger.Error(string.Format("Failed to initialize pen manager (service might be stopped...), error code: {0}",
                    penLibErrorCode));

                return;
            }
        }

        /// <summary>
        /// Attempt to update the license with the passed in license.
        /// </summary>
        /// <param name="file">Filepath of license to apply.</param>
        /// <returns>int - error code</returns>
        public int UpdateLicense(string file)
        {
            int errCode;
            InternalCAPI.PenLibraryLicenseUpdate(_penManager, file, out errCode);
            Console.WriteLine("Result = {0}", errCode);
            return errCode;
        }
        /// <summary>
        /// Releases the license manager, stops communication.
        /// </summary>
        public void Release()
        {            
            LibraryException.RaiseIfNotSucceeded(InternalCAPI.PenLibraryDestroyPenManager(this._penManager));
        }
    }
}
