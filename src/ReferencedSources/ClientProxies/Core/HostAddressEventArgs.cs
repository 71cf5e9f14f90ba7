/*
 * Event data carrying the host address of an address change.
 */
namespace ClientProxies
{
    using System;

    public class HostAddressEventArgs : EventArgs
    {
        public string HostAddress { get; set; }
    }
}
