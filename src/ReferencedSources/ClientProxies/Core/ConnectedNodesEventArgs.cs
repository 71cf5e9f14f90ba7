/*
 * Event data carrying a count of connected nodes.
 */
namespace ClientProxies
{
    using System;

    public class ConnectedNodesEventArgs : EventArgs
    {
        public int ConnectedNodes { get; set; }
    }
}
