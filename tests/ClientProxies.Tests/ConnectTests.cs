using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using ClientProxies;
using Xunit;

namespace ClientProxies.Tests {
    public class ConnectTests {
        [Fact]
        public void ConnectWithNothingListeningThrowsAtOnce() {
            var listener = new TcpListener( IPAddress.Loopback, 0 );
            listener.Start();
            var port = ( (IPEndPoint)listener.LocalEndpoint ).Port;
            listener.Stop();

            using ( var agent = ServiceProxyUtilities.CreateServiceAgent <BaseStorageServicesProxy>() ) {
                var watch = Stopwatch.StartNew();
                Assert.ThrowsAny <SocketException>( () => agent.Connect( "localhost:" + port, null ) );
                Assert.True( watch.Elapsed < TimeSpan.FromSeconds( 10 ) );
                Assert.Null( agent.ServiceVersion );
            }
        }
    }
}
