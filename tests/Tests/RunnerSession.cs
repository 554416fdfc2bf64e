using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    /// <summary>Runs the runner as its own process on typed input, with its own environment file.</summary>
    public static class RunnerSession
    {
        public static string Run(string input, string envFile, params string[] args)
        {
            string runner = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Runner.exe");
            var start = new ProcessStartInfo("mono", "\"" + runner + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["PLANT_ENV_FILE"] = envFile;
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
