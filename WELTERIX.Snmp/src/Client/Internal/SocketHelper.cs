using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace WELTERIX.Snmp.Client.Internal
{
	static class SocketHelper
	{
		/// <summary>
		/// This is the Windows control code for the UDP connection-reset behaviour.
		/// </summary>
		public const int SIO_UDP_CONNRESET = -1744830452;
		static public void InitSocket(this Socket s)
        {
			s.Ttl = 255; //SNMP 1, 2, 3 asks for 255
			// The control code exists only on Windows.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// IOControl can only be called on 2005/XP SP2 and up...
				s.IOControl(SIO_UDP_CONNRESET, new byte[] { 0, 0, 0, 0 }, null);
			}

		}
	}
}
