using System;
using System.ServiceModel;
using Evmetix.Live.PenAccess.Common.Logging;
using Evmetix.Live.PenAccess.Common;
namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Client helper for doing Duplex operations
    /// </summary>
    /// <typeparam name="TContract">tcp contract type</typeparam>
    class ServiceClient<TContract>
    {
        #region Members

        /// <summary>
        /// Client uses this channel factory
        /// </summary>
        protected ChannelFactory<TContract> _channelFactory;

        bool _subscribed = false;

        /// <summary>
        /// IContract, keeps contract context if existing
        /// </summary>
        protected TContract _contract = default(TContract);
        #endregion

        #region Properties

        /// <summary>
        /// Gets and sets the factory for this client.
        /// </summary>
        public ChannelFactory<TContract> ChannelFactory
        {
            get { return _channelFactory; }
            set { _channelFactory = value; }
        }

        /// <summary>
        /// Internal setter for contract
        /// </summary>
        internal TContract Contract
        {
            set { _contract = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initializes the client and opens channel
        /// </summary>
        public TContract CreateChannel()
        {
            return CreateChannel(false);
        }

        public TContract CreateChannel(bool subscribe)
        {
            return CreateChannel(subscribe, new TimeSpan(0, 0, 60));
        }

        public TContract CreateChannel(bool subscribe, TimeSpan operationTimeout)
        {
            //this is special case.. we will use contract as client if we have one (this is when we have active context with device)
            TContract retval = _contract;

            if (_contract != null)
            {
                  return _contract;
            }
            retval = _channelFactory.CreateChannel();
            IClientChannel clientChannel = retval as IClientChannel;
            clientChannel.OperationTimeout = operationTimeout;
            try
            {
                clientChannel.Open();
                if (subscribe)
                {
                    IEventContainerContract eventContainer = retval as IEventContainerContract;
                    if (eventContainer != null)
                    {
                        eventContainer.SubscribeForEvents();
                        _subscribed = true;
                    }
                }
            }
            catch
            {
                clientChannel.Abort();
                throw;
            }
            return retval;
        }

        /// <summary>
        /// Closes client channel
        /// </summary>
        public void CloseChannel(TContract contract)
        {
            if (contract == null)
            {
                PAFLogger.Error("ServiceClient.CloseChannel", "Request to close contract that is null ?!!");
                return;
            }
            IClientChannel channel = contract as IClientChannel;
            if (channel != null)
            {
                if (_subscribed)
                {
                    IEventContainerContract eventContainer = contract as IEventContainerContract;
                    try
                    {
                        if (eventContainer != null)
                        {
                            eventContainer.UnsubscribeFromEvents();
                        }
                    }
                    catch (Exception ex)
                    {
                        PAFLogger.Error("ServiceClient.UnsubscribeFromEvents failed", ex);
                    }
                }
                try
                {
                    channel.Close();
                    channel.Dispose();
                }
                catch (Exception ex)
                {
                    PAFLogger.Error("ServiceClient.CloseChannel", ex);
                    channel.Abort();
                }
            }
        }
        #endregion
    }
}
