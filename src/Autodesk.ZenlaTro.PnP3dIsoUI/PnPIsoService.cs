/*
 * Runs isometric jobs on a separate gRPC service process. Start makes sure one service process is
 * running, then sends the job JSON and listens on a server stream for result updates. The process
 * handle and its port are static, so later calls reuse the service an earlier call started for as
 * long as it stays alive. Each streamed update is deserialized, matched against the sent job's Id
 * and turned into a result list and summary flags for the host UI. Any failure while streaming
 * kills the service process, so the next Start launches a fresh one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.Iso.Common;
using Autodesk.ZenlaTro.Iso.Common.gRPC;
using Autodesk.ZenlaTro.Iso.Common.gRPC.IsoService;
using Grpc.Core;
using Grpc.Net.Client;

namespace Autodesk.ZenlaTro.PnP3dIsoUI
{
    public static class PnPIsoService
    {
        /// <summary>
        /// The service process this class launched; null means none is known to be running, and the
        /// next check starts one.
        /// </summary>
        private static Process _gRpcServiceProcess;
        /// <summary>
        /// Guards the check-and-start sequence so that concurrent Start calls cannot launch two
        /// service processes.
        /// </summary>
        private static object _locker = new object();

        /// <summary>
        /// Port the current service process was started with; it is only set when a new process is
        /// launched, so it stays valid for reuse while that process lives.
        /// </summary>
        private static int _port;
        /// <summary>
        /// The service must be checked before streaming, because RecieveResponse builds its channel
        /// from _port, which the start step sets.
        /// </summary>
        public static async void Start(string jobdata)
        {
            CheckIsoService();

            await RecieveResponse(jobdata);
        }

        // This method validate the process of IsoService exists, if not create a new process
        private static void CheckIsoService()
        {
            lock (_locker)
            {
                // Cleanup runs first so that StartIsoService sees null only when the tracked
                // process is really gone.
                CleanExistingServices();

                StartIsoService();
            }
        }

        private static void CleanExistingServices()
        {
            bool hasService = false;
            if (_gRpcServiceProcess != null)
            {
                try
                {
                    // GetProcessById throws when no process has that id, which leaves hasService
                    // false.
                    Process.GetProcessById(_gRpcServiceProcess.Id);
                    hasService = true;
                }
                catch { }
            }

            var gRpcService = Process.GetProcessesByName("PnPIsoCommonGRPC");
            foreach (var p in gRpcService)
            {
                try
                {
                    // Other processes with the service's executable name are killed only when the
                    // tracked one is alive and they are not it.
                    if (hasService && p.Id != _gRpcServiceProcess.Id)
                        p.Kill();
                }
                catch { }
            }

            // Forgets the tracked process once it has exited, so StartIsoService launches a new
            // one.
            if ((hasService && _gRpcServiceProcess == null) || (!hasService && _gRpcServiceProcess != null))
                _gRpcServiceProcess = null;
        }

        private static void StartIsoService()
        {
            // A live service from an earlier call is reused with its existing port.
            if (_gRpcServiceProcess !=null)
                return;

            // The proxy is set before any channel is created, since HttpClient.DefaultProxy
            // applies to the whole process.
            HandlerProxy();

            _port = IsoServiceClient.GetAvaibalePort(7100);

            string language = RegUtils.ProductUILanguage;
            string regRoot = RegUtils.GetMachineProductRegRoot();
            _gRpcServiceProcess = new Process();
            _gRpcServiceProcess.StartInfo.FileName = RegUtils.GetAcadVerticalPath("PnPIsoCommonGRPC.exe");
            _gRpcServiceProcess.StartInfo.Arguments = $"/port:{_port} /language:{language} /regroot:{regRoot}";
            _gRpcServiceProcess.StartInfo.UseShellExecute = false;
            _gRpcServiceProcess.StartInfo.CreateNoWindow = true;
            _gRpcServiceProcess.StartInfo.RedirectStandardOutput = true;
            _gRpcServiceProcess.StartInfo.RedirectStandardInput = true;

            _gRpcServiceProcess.Start();
        }

        private static async Task RecieveResponse(string jobdata)
        {
            // An empty job sends nothing, but the service that Start ensured stays running.
            if (string.IsNullOrEmpty(jobdata))
                return;

            // The job is parsed only to read its Id and items; the service receives the original
            // JSON string unchanged.
            var job = JsonSerializer.Deserialize<Job>(jobdata);
            using var channel = GrpcChannel.ForAddress($"http://localhost:{_port}");
            var client = new IsoServiceClient(channel);

            //If the current project is a Cloud project then we must show list dialog first,
            //in other case we must follow current logic
            if (ISOUIUtils.IsCloudProject())
            {
                var inputFiles = job.Items.Select(c => c.InputFilePath).ToList();
                var jobsIds = job.Items.Select(c => c.Id).ToList();
                // For cloud projects the progress form is opened with each item's input file and
                // id before the job is sent.
                Commands.arx_initIsoProcessForm(inputFiles, jobsIds);
                client.CurrentJobId = job.Id;
            }

            try
            {
                // One subscribe call enqueues the job and keeps the response stream open for up to
                // 24 hours, and several updates may arrive before the stream ends.
                var call = client.Subscribe(new ActionMessage
                {
                    EnqueueJob = new EnqueueJobRequest
                    {
                        Job = jobdata
                    }
                }, deadline: DateTime.UtcNow.AddHours(24));
                await foreach (var response in call.ResponseStream.ReadAllAsync())
                {
                    if (response != null)
                    {
                        // Passing the sent job's Id makes OnJobComplete ignore updates for other
                        // jobs.
                        OnJobComplete(response.JobData, job.Id);
                    }
                }
            }
            catch
            {
                // Any failure while calling or streaming, including the deadline expiring, kills
                // the service and is reported as a job without result, since nothing can catch an
                // exception of the async void Start.
                CloseIsoServiceProcess();

                Commands.arx_results2GUI(0, false, true, true);
            }
        }

        private static void HandlerProxy()
        {
            // When the default proxy would route localhost traffic, it is replaced by one at the
            // same address that bypasses local addresses, so the channel to localhost goes direct.
            var proxyUri = HttpClient.DefaultProxy.GetProxy(new Uri("http://localhost"));
            if (proxyUri != null)
            {
                HttpClient.DefaultProxy = new System.Net.WebProxy
                {
                    Address = proxyUri,
                    BypassProxyOnLocal = true
                };
            }

        }


        private static void OnJobComplete(string jobdata,string jobId)
        {
            var results = new System.Collections.Generic.List<string>();
            var job = JsonSerializer.Deserialize<Job>(jobdata);

            // An empty jobId accepts any update; otherwise only the job with that Id is reported.
            if (string.IsNullOrEmpty(jobId) || job.Id == jobId)
            {
                var noResult = job.Items == null;
                var hasErrors = false;
                var iscanceled =false; 
                if (!noResult)
                {
                    foreach (var jobitem in job.Items)
                    {                        
                        // Only .dwg outputs, with the extension compared case-insensitively, count
                        // as drawings.
                        var dwgFiles = jobitem.GeneratedFiles?.Where(c => string.Compare(Path.GetExtension(c), ".dwg", true) == 0);
                        var noOutputFile = dwgFiles == null || !dwgFiles.Any();
                        var currentIscanceled = jobitem.IsCanceled;
                        var currentErrors = !noOutputFile && jobitem.ErrorsEncountered;                        
                        // Each item adds a block: the ### marker, the status text, the input file
                        // name without extension, then the drawing paths.
                        results.Add("###");                        
                        // Precedence: canceled, then no drawing means error, then errors with a
                        // drawing mean warning, else success. For example, an item with Line1.dwg
                        // and ErrorsEncountered set gets the warning text.
                        var outputMessage = ISOUIUtils.GetResourceString(currentIscanceled ? "ISOJob_Cancel" : noOutputFile ? "ISOJob_Err": (currentErrors ? "ISOJob_Warn": "ISOJob_Succ"));                    
                        results.Add(outputMessage);
                        results.Add(Path.GetFileNameWithoutExtension(jobitem.InputFilePath));
                        // add filenames that we generated
                        if (!noOutputFile)
                            results.AddRange(dwgFiles);

                        // The flags are OR-ed, so a single item without a drawing marks the whole
                        // job as having no result.
                        noResult |= noOutputFile;
                        hasErrors |= currentErrors;
                        iscanceled |= currentIscanceled;                        
                    }

                    if (results.Count > 0)
                    {
                        var logfile = job.LogFilePath ?? "Iso.log";
                        Commands.arx_resultsList2GUI(results, logfile);
                    }

                    IsoUserSettings.A360IsoDrawingFolderUrn = job.Overrides.A360DrawingFolderUrn;
                }
                // The summary is reported for every matching job, with noResult true when the job
                // had no items.
                Commands.arx_results2GUI(0, iscanceled, noResult, hasErrors);
            }
        }

        public static void CloseIsoServiceProcess()
        {
            if(_gRpcServiceProcess != null)
            {
                try
                {
                    // GetProcessById throws if the process has already exited, which leaves nothing
                    // to kill; the finally block clears the field.
                    Process.GetProcessById(_gRpcServiceProcess.Id).Kill();
                }
                catch (ArgumentException) { }
                finally
                {
                    _gRpcServiceProcess = null;
                }
            }
        }
    }
}
