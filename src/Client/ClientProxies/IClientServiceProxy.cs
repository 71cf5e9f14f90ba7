/*
 * Proxy contract that adds a read-only Caption string to IProxyBase.
 */
using System;
using EvveVex.Executive;

namespace ClientProxies {
    public interface IClientServiceProxy : IProxyBase {
        String Caption { get; }
    }
}
