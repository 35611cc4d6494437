/*
 * Builds WCF channel factories for the service endpoints. The library, pen and pen-upgrader
 * contracts get duplex factories, which route server callbacks to an object the caller supplies.
 * Emulation and diagnostics get plain factories with no callback object. Every method takes its
 * binding from ServiceSettings.Instance.CreateBinding and its address from the given url, so all
 * channels share one binding setup. The methods differ on failure: the library and upgrader
 * methods log and return null, the pen and diagnostic methods log and rethrow, and the emulation
 * method throws whatever ErrorHandling.Proceed returns for the exception.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.Common.Logging;

namespace Evmetix.Live.PenAccess.Client
{
    /// <summary>
    /// Class responsible for creating communication channels. Implemented using Singleton pattern.
    /// </summary>
    public class ChannelFactory
   {
      #region Fields

      private static ChannelFactory _instance;

      #endregion

      #region Constructors

      /// <summary>
      /// Private, so that instances are only obtained through Instance.
      /// </summary>
      private ChannelFactory(){ }

      #endregion

      #region Properties

      /// <summary>
      /// Singleton instance of the ChannelFactory.
      /// </summary>
      public static ChannelFactory Instance
      {
         get { return _instance ?? (_instance = new ChannelFactory()); }
      }

       #endregion

       #region Methods

      /// <summary>
      /// Create a channel Factory for communicating with library. 
      /// </summary>
      /// <param name="url">An absolute address to library service</param>
      /// <param name="eventTarget">A callback interface</param>
      /// <returns>A reference to the ChannelFactory</returns>
      public DuplexChannelFactory<IPenLibraryContract> CreateLibraryFactory(string url, IPenConnectEventCallbacks eventTarget)
      {
         // Stays null if any step throws, so callers must check for null rather than catch an
         // exception.
         DuplexChannelFactory<IPenLibraryContract> result = null;
         try
         {
            Binding binding = ServiceSettings.Instance.CreateBinding();
            // EndpointAddress throws on a null or malformed url, and the catch below turns that
            // into a null result.
            EndpointAddress endpoint = new EndpointAddress(url);
            // eventTarget is the instance that receives calls from the service on channels made
            // from this factory.
            result = new DuplexChannelFactory<IPenLibraryContract>(eventTarget, binding, endpoint);
         }
         catch (Exception exception)
         {
            PAFLogger.Error("ChannelFactory.CreateLibraryFactory: Failed to create library factory", exception);
         }
         return result;
      }

        /// <summary>
        /// Create a channel Factory for communicating with pen. 
        /// </summary>
        /// <param name="url">An absolute address to pen service</param>
        /// <param name="eventTarget">A callback interface</param>
        /// <returns>A reference to the ChannelFactory</returns>
      public DuplexChannelFactory<IGenericPenContractAsync> CreatePenFactory(string url, Common.IProgressCallback eventTarget)
      {
         DuplexChannelFactory<IGenericPenContractAsync> result = null;
         try
         {
            Binding binding = ServiceSettings.Instance.CreateBinding();
            EndpointAddress endpoint = new EndpointAddress(url); 
            result = new DuplexChannelFactory<IGenericPenContractAsync> (eventTarget, binding, endpoint);
         }
         catch (Exception exception)
         {
            PAFLogger.Error("ChannelFactory.CreatePenFactory: Failed to create pen channel", exception);
            // Unlike CreateLibraryFactory, this method logs the error and then rethrows it with
            // its original stack, so callers never receive a null factory.
            throw;
         }
         return result;
      }

      /// <summary>
      /// Same steps as CreatePenFactory, but a failure is logged and null is returned instead of
      /// the exception being thrown.
      /// </summary>
      public DuplexChannelFactory<IPenUpgraderContractAsync> CreatePenUpgraderFactory(string url, Common.IProgressCallback eventTarget)
      {
          DuplexChannelFactory<IPenUpgraderContractAsync> result = null;
          try
          {
              Binding binding = ServiceSettings.Instance.CreateBinding();
              EndpointAddress endpoint = new EndpointAddress(url);
              result = new DuplexChannelFactory<IPenUpgraderContractAsync>(eventTarget, binding, endpoint);
          }
          catch (Exception exception)
          {
              PAFLogger.Error("ChannelFactory.CreatePenUpgraderFactory: Failed to create pen upgrader channel", exception);
          }
          return result;
      }

        /// <summary>
        /// Create a channel Factory for communicating with emulated pen. 
        /// </summary>
        /// <param name="url">An absolute address to pen service</param>
        /// <returns>A reference to the ChannelFactory</returns>
      public ChannelFactory<IEmulatedPenContract> CreatePenEmulationFactory(string url)
      {
          ChannelFactory<IEmulatedPenContract> result = null;
          try
          {
              Binding binding = ServiceSettings.Instance.CreateBinding();
              EndpointAddress endpoint = new EndpointAddress(url);
              // No callback object is needed here, so a plain ChannelFactory is built rather than
              // a duplex one.
              result = new ChannelFactory<IEmulatedPenContract>(binding, endpoint);
          }
          catch (Exception exception)
          {
              PAFLogger.Error("ChannelFactory.CreatePenEmulationFactory: Failed to create pen channel", exception);
              // The exception is handed to ErrorHandling.Proceed, and the value it returns is what
              // gets thrown.
              throw ErrorHandling.Proceed(exception);
          }
          return result;
      }

        /// <summary>
        /// Create a channel Factory for communicating with diagnostic interface. 
        /// </summary>
        /// <param name="url">An absolute address to pen service</param>
        /// <returns>A reference to the ChannelFactory</returns>
      public ChannelFactory<IDiagnosticsContract> CreateDiagnosticFactory(string url)
      {
          ChannelFactory<IDiagnosticsContract> result = null;
          try
          {
              Binding binding = ServiceSettings.Instance.CreateBinding();
              EndpointAddress endpoint = new EndpointAddress(url);
              result = new ChannelFactory<IDiagnosticsContract>(binding, endpoint);
              // Logged only on success, together with the url, so the diagnostic address in use
              // can be traced.
              PAFLogger.Info(string.Format("ChannelFactory.CreateDiagnosticFactory: Diagnostic factory created, url: {0}", url));
          }
          catch (Exception exception)
          {
              PAFLogger.Error("ChannelFactory.CreateDiagnosticFactory: Failed to create diagnostic channel", exception);
              // ServiceMonitor's constructor calls this method, so a failure here propagates out
              // of that constructor.
              throw;
          }
          return result;
      }

      #endregion
   }
}
