/*
 * Service behaviour attribute that, when the host applies dispatch behaviours, creates one
 * IErrorHandler of the type passed to its constructor and adds it to the ErrorHandlers of every
 * channel dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Evmetix.Live.PenAccess.PenService
{
    /// <summary>
    /// Puts an instance of the given IErrorHandler on every channel dispatcher of the service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    internal class ErrorBehaviorAttribute : Attribute, IServiceBehavior
    {
        private readonly Type _errorHandlerType;

        public ErrorBehaviorAttribute(Type errorHandlerType)
        {
            _errorHandlerType = errorHandlerType;
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // The true argument lets the handler type have a non-public parameterless constructor,
            // and this single instance is shared by all dispatchers.
            var errorHandler = (IErrorHandler)Activator.CreateInstance(_errorHandlerType, true);
            // Each dispatcher is cast to ChannelDispatcher, so one of any other type throws
            // InvalidCastException.
            foreach (ChannelDispatcherBase dispatcherBase in serviceHostBase.ChannelDispatchers)
                ((ChannelDispatcher)dispatcherBase).ErrorHandlers.Add(errorHandler);
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }
    }
}
