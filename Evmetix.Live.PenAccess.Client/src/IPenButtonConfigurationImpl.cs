/*
 * Describes the configurable buttons of a pen as the fixed pair BACK and NEXT, answering queries
 * for them without any native call.
 */
using Evmetix.Live.PenAccess.Common;
using System;
using System.Linq;

namespace Evmetix.Live.PenAccess.Client
{
    class IPenButtonConfigurationImpl : IPenButtonConfiguration
    {
        public ButtonConfiguration GetButtonConfiguration(PenButton button)
        {
            if (!HasButton(button))
            {
                throw new PenException(PEN_ERROR.PAF_INVALIDPARAMETER);
            }

            // Each supported button reports FEATURE_ON_NOT_PRESSED_DOWN, whatever was passed to
            // SetButtonConfiguration.
            return ButtonConfiguration.FEATURE_ON_NOT_PRESSED_DOWN;
        }

        public PenButton[] PenButtons
        {
            get { return _supportedButtons; }
        }

        public void SetButtonConfiguration(PenButton button, ButtonConfiguration configuration)
        {
            // Any other button throws PAF_INVALIDPARAMETER, and for BACK and NEXT the method
            // returns with no further effect.
            if (!HasButton(button))
            {
                throw new PenException(PEN_ERROR.PAF_INVALIDPARAMETER);
            }
        }

        public bool HasButton(PenButton penButton)
        {
            return _supportedButtons.Contains(penButton);
        }

        private PenButton[] _supportedButtons = { PenButton.BACK, PenButton.NEXT };
    }
}
