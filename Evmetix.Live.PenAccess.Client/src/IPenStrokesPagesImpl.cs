/*
 * Carries out the page-level pen operations: listing stored page addresses, deleting pages, and
 * fetching strokes for chosen pages, either blocking or through a completion callback. Each call
 * opens its own channel from the ServiceClient base. It converts PageAddress values to and from
 * their string form for the service. Every failure goes through ErrorHandling.Proceed, so callers
 * see the library's typed exceptions. The synchronous calls close the channel in a finally block,
 * while the asynchronous fetch passes the open channel to EndGetPagesStrokes, which closes it
 * after delivering the result.
 */
using System;
using System.Collections.Generic;
using Evmetix.Live.PenAccess.Common;

namespace Evmetix.Live.PenAccess.Client
{
    internal class IPenStrokesPagesImpl : ServiceClient<IGenericPenContractAsync>, IPenStrokesPages
    {
        /// <summary>
        /// The pen handed to every asynchronous completion callback, so the caller can tell which
        /// pen a stroke result belongs to.
        /// </summary>
        private IPen _pen;

        internal IPenStrokesPagesImpl(IPen pen)
        {
            _pen = pen;
        }

        #region IPenStrokesPages members
        public PageAddress[] GetPageList()
        {
            List<PageAddress> addresses = new List<PageAddress>();
            IGenericPenContractAsync proxy = null;
            try
            {
                proxy = this.CreateChannel();
                // Each raw string from the service is parsed by the PageAddress constructor. An
                // empty reply yields an empty array, and a failure while parsing any entry aborts
                // the whole list through the catch below.
                string[] rawAddresses = proxy.GetPageList();

                foreach (string rawAddress in rawAddresses)
                {
                    addresses.Add(new PageAddress(rawAddress));
                }
            }
            catch (Exception err)
            {
                throw ErrorHandling.Proceed(err);
            }
            finally
            {
                CloseChannel(proxy);
            }

            return addresses.ToArray();
        }

        public void RemovePage(PageAddress[] addresses)
        {
            ErrorHandling.CheckObjectForNull(addresses);
            IGenericPenContractAsync proxy = null;
            try
            {
                proxy = this.CreateChannel();
                List<string> rawAddresses = new List<string>();
                // Every element is converted, nulls included, so a null entry raises inside the
                // try and leaves through ErrorHandling.Proceed like any service failure.
                foreach (PageAddress pageAddress in addresses)
                    rawAddresses.Add(pageAddress.ToString());
                proxy.RemovePage(rawAddresses.ToArray());
            }
            catch (Exception err)
            {                
                throw ErrorHandling.Proceed(err);
            }
            finally
            {
                CloseChannel(proxy);
            }
        }

        public void GetStrokes(PageAddress[] addresses, EndGetPagesStrokes callback, object customObject)
        {
            ErrorHandling.CheckObjectForNull(addresses);
            ErrorHandling.CheckObjectForNull(callback);

            IGenericPenContractAsync proxy = null;
            try
            {
                // There is no finally here: on success the open channel travels inside the
                // GenericCallBackArguments and is closed later by EndGetPagesStrokes.
                proxy = this.CreateChannel(true, new TimeSpan(0, 5, 0));
                List<string> rawAddresses = new List<string>();
                // Null entries are skipped. If none remain, for example with an empty array or
                // [null, null], the invalid-parameter PenException is raised, then logged and
                // rethrown by the catch below.
                foreach (PageAddress address in addresses)
                    if (address != null)
                        rawAddresses.Add(address.ToString());
                if (rawAddresses.Count == 0)
                    throw new PenException(PEN_ERROR.PEN_ERROR_INVALID_PARAMETER);
                proxy.BeginGetSpecifiedStrokes(rawAddresses.ToArray(), this.EndGetPagesStrokes, new GenericCallBackArguments<EndGetPagesStrokes>(callback, proxy, customObject));                
            }
            catch (Exception err)
            {
                Common.Logging.PAFLogger.Error("IPenImpl.GetStrokes", err);
                CloseChannel(proxy);
                throw ErrorHandling.Proceed(err);
            }
        }

        public IPenData[] GetStrokes(PageAddress[] addresses)
        {
            ErrorHandling.CheckObjectForNull(addresses);
            IGenericPenContractAsync proxy = null;
            try
            {
                proxy = this.CreateChannel(true, new TimeSpan(0, 5, 0));
                List<PenStrokesDataImpl> strokesList = new List<PenStrokesDataImpl>();
                List<string> rawAddresses = new List<string>();
                foreach (PageAddress address in addresses)
                    if (address != null)
                        rawAddresses.Add(address.ToString());
                if (rawAddresses.Count == 0)
                    throw new PenException(PEN_ERROR.PEN_ERROR_INVALID_PARAMETER);
                InternalPenData[] data = proxy.GetSpecifiedStrokes(rawAddresses.ToArray());
                // A null or empty service reply gives an empty array, never null.
                if (data == null || data.Length == 0)
                    return strokesList.ToArray();

                foreach (InternalPenData strokes in data)
                {
                    strokesList.Add(new PenStrokesDataImpl(strokes));
                }

                return strokesList.ToArray();

            }
            catch (Exception err)
            {
                Common.Logging.PAFLogger.Error("IPenImpl.GetStrokes", err);
                throw ErrorHandling.Proceed(err);
            }
            finally
            {
                CloseChannel(proxy);
            }
        }


        /// <summary>
        /// Operation Callback for the begin get stroke request, invokes the delegated method when the operation
        /// is completed and contains the result
        /// </summary>
        /// <param name="asyncRes">The value used to store information about an asynchronous request.</param>
        void EndGetPagesStrokes(IAsyncResult asyncRes)
        {
            IGenericPenContractAsync proxy = null;
            try
            {
                // The state object is the GenericCallBackArguments built in GetStrokes, carrying
                // the user callback, the open channel and the caller's custom object.
                GenericCallBackArguments<EndGetPagesStrokes> arg = asyncRes.AsyncState as GenericCallBackArguments<EndGetPagesStrokes>;
                proxy = arg._Contract as IGenericPenContractAsync;
                CallbackResult result = new CallbackResult();
                PenStrokesDataImpl[] stroke = null;
                // The inner try turns a failure of EndGetSpecifiedStrokes into a CallbackResult
                // holding the converted exception and leaves stroke null, so the callback is still
                // invoked on error.
                try
                {
                    InternalPenData[] res = proxy.EndGetSpecifiedStrokes(asyncRes);
                    List<PenStrokesDataImpl> strokes = new List<PenStrokesDataImpl>();
                    if (res != null && res.Length > 0)
                        foreach (InternalPenData data in res)
                            strokes.Add(new PenStrokesDataImpl(data));

                    stroke = strokes.ToArray();
                }
                catch (Exception err)
                {                    
                        result = new CallbackResult(ErrorHandling.Proceed(err));
                }

                if (arg._Callback != null)
                {
                    arg._Callback(result, _pen, stroke, arg._CustomObject);
                }
            }
            catch (Exception err)
            {
                // This outer catch only logs, so an exception thrown by the user callback does not
                // escape to the thread that completed the call.
                Common.Logging.PAFLogger.Error("IPenImpl.EndGetStrokes", err);
            }
            finally
            {
                CloseChannel(proxy);
            }
        }
        #endregion
    }
}
