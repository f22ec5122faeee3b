/*
 * Event argument type for a received beacon; both constructors have empty bodies, so instances
 * hold no data of their own.
 */
using System;
using ECToolLibrary;
using static ECToolLibrary.CommonUtil;

namespace ECToolSetup.Codes
{
    class BeaconReceivedEventArgs : EventArgs
    {
        public BeaconReceivedEventArgs()
        {

        }
        public BeaconReceivedEventArgs(uint IN_uControllerID, uint IN_uDeviceID, string IN_strDescription1, string IN_strDescription2)
        {
        }
    }
}
