using System;
using System.Net;
using EvveVex.Executive;

namespace ClientProxies {
    /// <summary>
    /// Contract for an agent reaching a controller. TProxy is covariant, so an agent of a derived
    /// proxy can be used as one of its base proxy.
    /// </summary>
    public interface IBaseServiceAgent<out TProxy> : IDisposable where TProxy : BaseStorageServicesProxy {
        // Fire the event upon connection status change
        event Action<bool, String, String> OnConnectionChanged;

        // Connect to a controller address
        void Connect(String netAddress, NetworkCredential credential);

        // Disconnect from a controller
        void Disconnect();

        // Address of the connected controller
        String HostAddress { get; }

        // Service version of controller
        VersionData ServiceVersion { get; }

        // Storage services proxy
        TProxy StorageProxy { get; }

        // Exec services proxy
        ExecutiveServicesProxy ExecutiveProxy { get; }
    }
}
