// Stand-in for the storage controller, which can't be had here: it hosts one region's nodes on
// localhost and pushes the notifications typed on its standard input.
using System;
using System.Threading;
using EvveVex.Executive;

namespace StorageController {
    public static class Program {
        private const string USAGE = "Usage: StorageController.exe [--port P] [--nodes N] [--contract-version MAJOR.MINOR]";
        private const string COMMANDS = "Commands: notify <Notification> <id> | config | node add | node remove <n> | controller <n> | quit";

        public static int Main( string[] args ) {
            var port = PublicServiceAddress.DefaultPort;
            var nodes = 2;
            var version = Versioning.ContractVersion;
            for ( var i = 0; i + 1 < args.Length; i += 2 ) {
                if ( args[i] == "--port" ) port = int.Parse( args[i + 1] );
                else if ( args[i] == "--nodes" ) nodes = int.Parse( args[i + 1] );
                else if ( args[i] == "--contract-version" ) {
                    var v = Version.Parse( args[i + 1] );
                    version = new ContractVersionData { Major = v.Major, Minor = v.Minor };
                }
                else {
                    Console.Error.WriteLine( USAGE );
                    return 2;
                }
            }

            ThreadPool.SetMinThreads( 32, 32 );
            using ( var region = new Region( port, nodes, version ) ) {
                Console.WriteLine( "Region of {0} nodes from localhost:{1}, contract version {2}; controller {3}", nodes, port, version, region.ControllerAddress );
                Console.WriteLine( COMMANDS );
                string line;
                while ( ( line = Console.ReadLine() ) != null && line.Trim() != "quit" ) {
                    Console.WriteLine( Execute( region, line.Split( new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries ) ) );
                }
            }
            return 0;
        }

        private static string Execute( Region region, string[] words ) {
            int number;
            Node node;
            var command = string.Join( " ", words );
            if ( words.Length == 3 && words[0] == "notify" ) {
                var delivered = region.Notify( words[1], words[2] );
                return delivered < 0 ? "Unknown notification: " + words[1] : string.Format( "{0} pushed to {1} subscriber(s)", command, delivered );
            }
            if ( command == "config" )
                return string.Format( "ConfigurationChanged pushed to {0} subscriber(s)", region.Notify( "ConfigurationChanged", "config" ) );
            if ( command == "node add" ) {
                node = region.AddNode();
                return string.Format( "Added {0} at {1}", node.Id, node.HostAddress );
            }
            if ( words.Length == 3 && words[0] == "node" && words[1] == "remove" && int.TryParse( words[2], out number ) ) {
                node = region.RemoveNode( number );
                return node == null ? "No node " + number + " other than the controller" : "Removed " + node.Id;
            }
            if ( words.Length == 2 && words[0] == "controller" && int.TryParse( words[1], out number ) ) {
                node = region.MoveController( number );
                return node == null ? "No node " + number : "Controller moved to " + node.HostAddress;
            }
            return "Unknown command: " + command + ". " + COMMANDS;
        }
    }
}
