// Stand-in for the iso job service (PnPIsoCommonGRPC.exe): started as "/port:N /language:L
// /regroot:R", it serves gRPC on localhost:N. A subscribed job is worked item by item: a canceled
// item is left alone, an item whose input file is missing gets an error, and any other item gets
// its drawing written beside the input file. The job then streams back with its results. The
// service ends when its standard input ends, as it does when the host that started it goes.
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Autodesk.ZenlaTro.Iso.Common;
using Autodesk.ZenlaTro.Iso.Common.gRPC;
using Grpc.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace IsoService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(Array.Find(args, a => a.StartsWith("/port:")).Substring("/port:".Length));
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(port, o => o.Protocols = HttpProtocols.Http2));
            builder.Services.AddGrpc();
            WebApplication app = builder.Build();
            app.MapGrpcService<JobService>();
            Task.Run(() =>
            {
                Console.In.ReadToEnd();
                app.Lifetime.StopApplication();
            });
            app.Run();
        }
    }

    public class JobService : IsoJobService.IsoJobServiceBase
    {
        public override async Task Subscribe(ActionMessage request, IServerStreamWriter<JobUpdate> responseStream, ServerCallContext context)
        {
            Job job = JsonSerializer.Deserialize<Job>(request.EnqueueJob.Job);
            foreach (JobItem item in job.Items)
            {
                if (item.IsCanceled)
                    continue;
                if (!File.Exists(item.InputFilePath))
                {
                    item.ErrorsEncountered = true;
                    continue;
                }
                string drawing = Path.ChangeExtension(item.InputFilePath, ".dwg");
                File.WriteAllText(drawing, "Iso drawing of " + Path.GetFileName(item.InputFilePath) + "\n");
                item.GeneratedFiles = new[] { drawing };
            }
            job.Overrides ??= new JobOverrides();
            await responseStream.WriteAsync(new JobUpdate { JobData = JsonSerializer.Serialize(job) });
        }
    }
}
