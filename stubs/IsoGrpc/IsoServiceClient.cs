// Stand-in for the iso library's client of the iso job service: the generated client, a free local
// port for a new service, and calls that wait for a service that is still starting.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Grpc.Core;
using Grpc.Net.Client;

namespace Autodesk.ZenlaTro.Iso.Common.gRPC.IsoService
{
    public class IsoServiceClient : IsoJobService.IsoJobServiceClient
    {
        public IsoServiceClient(GrpcChannel channel) : base(channel) { }

        public string CurrentJobId { get; set; }

        /// <summary>The first port from startPort on that no one listens on at this machine.</summary>
        public static int GetAvaibalePort(int startPort)
        {
            for (int port = startPort; ; port++)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                try
                {
                    listener.Start();
                    return port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    listener.Stop();
                }
            }
        }

        public override AsyncServerStreamingCall<JobUpdate> Subscribe(ActionMessage request, Metadata headers = null, DateTime? deadline = null, CancellationToken cancellationToken = default)
        {
            return base.Subscribe(request, new CallOptions(headers, deadline, cancellationToken).WithWaitForReady());
        }
    }
}
