/*
 * Reads and sets the pen's auto power-off interval and lists its supported values over the generic
 * pen contract. Each call gets a channel from the inherited CreateChannel, which reuses the
 * contract set by the factory constructor when there is one, makes one call and closes the channel
 * in finally. Any exception is passed to ErrorHandling.Proceed and whatever it returns is thrown.
 */
using System;
using Evmetix.Live.PenAccess.Common;
namespace Evmetix.Live.PenAccess.Client
{
    class IPenAutoPowerImpl : ServiceClient<IGenericPenContractAsync>, IPenAutoPower
    {
        #region IPenAutoPower Members

        /// <summary>
        /// Returns auto off interval
        /// </summary>
        /// <returns>auto off interval</returns>
        public int GetOffInterval()
        {
            int retval = 0;
            IGenericPenContractAsync channel = null;

            try
            {
                channel = CreateChannel();
                retval = channel.GetOffInterval();
            }
            catch (Exception e)
            {
                // The caller sees the exception that ErrorHandling.Proceed returns, and the
                // finally block still closes the channel.
                throw ErrorHandling.Proceed(e);
            }
            finally
            {
                // If CreateChannel threw, channel is still null here, so CloseChannel only logs an
                // error and returns.
                CloseChannel(channel);
            }
            return retval;

        }

        /// <summary>
        /// Sets auto off interval
        /// </summary>
        /// <param name="seconds">seconds</param>
        public void SetOffInterval(int seconds)
        {
            IGenericPenContractAsync channel = null;

            try
            {

                channel = CreateChannel();

                // The seconds value is sent as given; this method does no range check.
                channel.SetOffInterval(seconds);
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

        /// <summary>
        /// Returns supported auto off interval values
        /// </summary>
        /// <returns>auto off interval array</returns>
        public Int32[] GetOffSupportedValues()
        {
            IGenericPenContractAsync channel = null;
            Int32[] retval = null;
            try
            {
                channel = CreateChannel();
                retval = channel.GetOffSupportedValues();
            }
            catch (Exception e)
            {
                throw ErrorHandling.Proceed(e);
            }
            finally
            {
                CloseChannel(channel);

            }

            // The array from the service is returned directly, with no null check here.
            return retval;
        }

        #endregion
    }
}
