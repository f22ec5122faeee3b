/*
 * Event arguments that carry no data beyond the base EventArgs.
 */
using System;

namespace ECToolManager.Codes
{
	class ECToolManagerUSBConnectionEventArgs : EventArgs
	{
		public ECToolManagerUSBConnectionEventArgs(  )
		{
		}
	}
}
