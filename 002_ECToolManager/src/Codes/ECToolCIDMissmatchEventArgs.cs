/*
 * Event data that carries no fields, so raising the event is the whole message.
 */
using System;

namespace ECToolManager.Codes
{
    public class ECToolCIDMissmatchEventArgs : EventArgs
    {
        public ECToolCIDMissmatchEventArgs()
        {

        }
    }
}
