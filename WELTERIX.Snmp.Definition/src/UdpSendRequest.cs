/*
 * Pairs an encoded message buffer with the endpoint it should be sent to over UDP.
 */
using WELTERIX.Snmp.Definition;
using System;
using System.Net;

namespace WELTERIX.Snmp.Definition
{
    public struct UdpSendRequest
    {

        public UdpSendRequest(byte[] buffer, IPEndPoint remoteEndPoint)
        {
            Buffer = buffer;
            RemoteEndPoint = remoteEndPoint;
        }

        public byte[] Buffer { get; }

        public IPEndPoint RemoteEndPoint { get; }
    }


}
