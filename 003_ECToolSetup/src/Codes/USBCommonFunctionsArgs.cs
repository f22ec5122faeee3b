/*
 * Event argument type deriving from EventArgs that has only an empty constructor and no fields.
 */
using System;
using ECToolLibrary;
using static ECToolLibrary.CommonUtil;
using static ECToolSetup.Codes.ECToolCommonUtil;

namespace ECToolSetup.Codes
{
    public class USBCommonFunctionsArgs : EventArgs
    {
        public USBCommonFunctionsArgs()
        {

        }
    }
}
