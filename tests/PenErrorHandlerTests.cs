using System;
using System.ServiceModel;
using Evmetix.GenericPenInterfaces;
using Evmetix.Live.FirmwareUtil.Exceptions;
using Evmetix.Live.PenAccess.Common;
using Evmetix.Live.PenAccess.PenService;
using Xunit;

namespace Evmetix.Tests
{
    /// <summary>
    /// Maps exceptions through PenErrorHandler.ProceedException and checks the PEN_ERROR code each
    /// one carries in its FaultException&lt;ServiceFault&gt; detail.
    /// </summary>
    public class PenErrorHandlerTests
    {
        private static PEN_ERROR Mapped(Exception error)
        {
            // The cast throws, and fails the test, if ProceedException returns anything other than
            // a FaultException<ServiceFault>.
            var fault = (FaultException<ServiceFault>)new PenErrorHandler().ProceedException(error);
            return (PEN_ERROR)fault.Detail.ErrorCode;
        }

        [Fact]
        public void ExceptionsBecomeTypedFaults()
        {
            Assert.Equal(PEN_ERROR.PAF_FIRMWARENOTVALID, Mapped(new FirmwarePackageException("bad")));
            // This and the next case differ only in the letter case of the message, so the mapping
            // of this exception type depends on its message text, matched case-sensitively.
            Assert.Equal(PEN_ERROR.PAF_PENNOTCONNECTED, Mapped(new Evmetix.Live.PenDriver.Exceptions.PenException("device disconnected")));
            Assert.Equal(PEN_ERROR.PAF_PEN_SPECIFIC_ERROR, Mapped(new Evmetix.Live.PenDriver.Exceptions.PenException("Device Disconnected")));
            Assert.Equal(PEN_ERROR.PAF_PENNOTCONNECTED, Mapped(new Evmetix.GenericPenInterfaces.PenException(PENSDK_ERROR.PENSDK_PENNOTCONNECTED, "")));
            Assert.Equal(PEN_ERROR.PAF_INVALIDPARAMETER, Mapped(new ArgumentException()));
            // ArgumentNullException derives from ArgumentException yet is expected to map to the
            // undefined error, not to invalid parameter.
            Assert.Equal(PEN_ERROR.PAF_UNDEFINED_ERROR, Mapped(new ArgumentNullException()));
            Assert.Equal(PEN_ERROR.PAF_PENOPERATIONNOTSUPPORTED, Mapped(new NotSupportedException()));
        }
    }
}
