/*
 * Runs the Runner console host for end-to-end tests and returns everything it printed. Run starts
 * it as a separate mono process, feeds the input on standard input and points PLANT_ENV_FILE at
 * the given file. RunHere calls the same entry point in the test process after swapping the
 * console. Afterwards it restores the console and trace listeners, closes any documents opened
 * during the run, disposes open forms and closes the project.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.ZenlaTro.PlantInstance;

namespace Tests
{
    /// <summary>Runs the runner as its own process on typed input, with its own environment file.</summary>
    public static class RunnerSession
    {
        public static string Run(string input, string envFile, params string[] args)
        {
            // The runner executable is expected next to the test binaries.
            string runner = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Runner.exe");
            var start = new ProcessStartInfo("mono", "\"" + runner + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // The runner reads and writes its saved settings through this file, so each test can
            // start from its own.
            start.EnvironmentVariables["PLANT_ENV_FILE"] = envFile;
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                // Closing input before reading tells the runner no more commands will come.
                process.StandardInput.Close();
                // All output is read before waiting for exit, so a full output pipe cannot block
                // the child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Runs the runner in this process, so that it can open drawings saved here; then puts back
        /// the console and trace listeners, and closes the documents, windows and project it opened.
        /// </summary>
        public static string RunHere(string input, params string[] args)
        {
            TextReader stdin = Console.In;
            TextWriter stdout = Console.Out, output = new StringWriter();
            TraceListener[] listeners = Trace.Listeners.Cast<TraceListener>().ToArray();
            // The documents are snapshotted before the run so that only ones the run opens are
            // closed afterwards.
            List<Document> documents = Application.DocumentManager.Cast<Document>().ToList();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                Runner.Program.Main(args);
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
                Trace.Listeners.Clear();
                Trace.Listeners.AddRange(listeners);
                // The list is copied first because closing documents changes the collection being
                // walked.
                foreach (Document document in Application.DocumentManager.Cast<Document>().Except(documents).ToList())
                    Application.DocumentManager.CloseDocument(document);
                // Every open form is disposed, not only those the run created.
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
                    form.Dispose();
                PlantApplication.CloseProject();
            }
            return output.ToString();
        }
    }
}
