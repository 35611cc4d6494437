/*
 * Gets and sets the pen's Bluetooth pin code over the generic pen contract. Each call opens a
 * channel, makes one request and closes the channel in finally, and exceptions are passed through
 * ErrorHandling.Proceed.
 */
using System;
using Evmetix.Live.PenAccess.Common;
namespace Evmetix.Live.PenAccess.Client
{
    class IPenBluetoothImpl : ServiceClient<IGenericPenContractAsync>, IPenBluetooth
    {
        #region IPenBluetooth Members
        /// <summary>
        /// Gets bluetooth pin code
        /// </summary>
        /// <returns>pincode</returns>
        public String GetPin()
        {
            String retval = null;
            IGenericPenContractAsync channel = null;
            try
            {
                channel = CreateChannel();
                retval = channel.GetPin();
            }
            catch (Exception e)
            {
                throw ErrorHandling.Proceed(e);
            }
            finally
            {
                // This runs on both success and failure; if CreateChannel threw, channel is null
                // and CloseChannel just logs and returns.
                CloseChannel(channel);
            }
            return retval;
        }

        /// <summary>
        /// Sets bluetooth pin code
        /// </summary>
        /// <param name="pinCode">pincode</param>
        public void SetPin(String pinCode)
        {
            // pinCode is checked before any channel is opened; its length and content are not
            // checked here.
            ErrorHandling.CheckObjectForNull(pinCode);
            IGenericPenContractAsync channel = null;

            try
            {
                channel = CreateChannel();
                channel.SetPin(pinCode);
            }
            catch (Exception e)
            {
                throw ErrorHandling.Proceed(e);
            }
            finally
            {
                CloseChannel(channel);
            }
        }
        #endregion
    }
}
