// Stand-in for the logger device (not part of the product): starts one StandIn from the command line.
using System;
using System.Threading;

namespace LoggerStandIn
{
    /// <summary>
    /// mono LoggerStandIn.exe --port 5001 --model LC2 [--arrays N] [--id LC2-SIM01]
    /// Listens on 127.0.0.1 only and runs until the process is stopped.
    /// </summary>
    public static class Program
    {
        public static int Main( string[] args )
        {
            int port = StandIn.DEFAULT_PORT;
            string model = "LC2";
            int arrays = 0;
            string id = null;
            for ( int i = 0; i + 1 < args.Length; i += 2 )
            {
                switch ( args[i] )
                {
                    case "--port": port = int.Parse( args[i + 1] ); break;
                    case "--model": model = args[i + 1]; break;
                    case "--arrays": arrays = int.Parse( args[i + 1] ); break;
                    case "--id": id = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine( "usage: LoggerStandIn.exe --port 5001 --model LC1|LC2|LC4|LC16|LC3 [--arrays N] [--id ID]" );
                        return 1;
                }
            }
            StandIn standIn = new StandIn( model, port, arrays );
            if ( id != null )
                standIn.Id = id;
            standIn.Log = Console.Out;
            standIn.Start();
            Console.WriteLine( "Logger stand-in {0} ({1}) listening on 127.0.0.1:{2}", standIn.Model, standIn.Id, standIn.Port );
            Thread.Sleep( Timeout.Infinite );
            return 0;
        }
    }
}
