/*
 * An empty EventArgs subclass, so the event itself is the whole signal.
 */
using System;

namespace ECToolManager.Codes
{
    public class ECToolPanelOverEventArgs : EventArgs
    {
        public ECToolPanelOverEventArgs()
        {

        }
    }
}
