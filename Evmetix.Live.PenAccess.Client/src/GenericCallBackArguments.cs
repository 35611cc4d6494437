/*
 * Bundles a callback, the contract it was issued on and a caller's custom object into one object;
 * the constructor only stores the three values.
 */
using System;
using Evmetix.Live.PenAccess.Common;
namespace Evmetix.Live.PenAccess.Client
{
    class GenericCallBackArguments<CallBack>
    {
        public CallBack _Callback;
        public Object _CustomObject;
        public Object _Contract;

        public GenericCallBackArguments(CallBack callback, Object contract, Object customObject)
        {
            _Callback = callback;
            _CustomObject = customObject;
            _Contract = contract;
        }
    }
}
