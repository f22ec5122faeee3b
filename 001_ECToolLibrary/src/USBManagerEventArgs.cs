/*
 * Event argument type deriving from EventArgs, carrying no data.
 */
using System;

namespace ECToolLibrary
{
    public class USBManagerEventArgs : EventArgs
    {
    }
}
