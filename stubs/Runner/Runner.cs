// The start: stands in for the CAD host's part in running the plug-ins. It opens one drawing and
// the plant project whose folder the command line names, loads the parts' assemblies from its own
// folder and finds their commands by the command attribute, then opens the drawings named after
// the folder (they must have been saved in this process; one that can't be opened is reported),
// running the drawing checker on each P&ID drawing of the project while the auto-check switch is
// on. It reads commands and prompt answers from standard input, one per line; after each command
// the active editor enters its quiescent state. The host's own REGEN3 has no display to
// regenerate. The editor's messages and the debug output go to standard output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.PlantInstance;
using Autodesk.ZenlaTro.PnPCommonUiUtils;

namespace Runner
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
            Trace.AutoFlush = true;
            Application.DocumentManager.Add("");
            if (args.Length > 0)
                PlantApplication.OpenProject(args[0]);
            Dictionary<string, MethodInfo> commands = FindCommands(AppDomain.CurrentDomain.BaseDirectory);
            for (int i = 1; i < args.Length; i++)
            {
                Database drawing = new Database(false, true);
                try
                {
                    drawing.ReadDwgFile(args[i], FileShare.ReadWrite, true, "");
                }
                catch (Autodesk.AutoCAD.Runtime.Exception e)
                {
                    Console.Out.Write("Drawing \"" + args[i] + "\" could not be opened: " + e.ErrorStatus + ".\n");
                    drawing.Dispose();
                    continue;
                }
                Document document = Application.DocumentManager.Open(drawing, drawing.Filename);
                StringBuilder autoCheck = new StringBuilder();
                CommonUIUtils.acedGetEnv("DWGCHECKERAUTOCHECKSWITCH", autoCheck);
                if (int.TryParse(autoCheck.ToString(), out int on) && on > 0 && PlantApplication.ProjectPart("PnId")?.DataLinksManager.GetDrawingId(drawing) >= 0)
                {
                    document.SendStringToExecute("PLANTDWGCHECKER\n", true, false, false);
                    while (Application.DocumentManager.PendingInput.Count > 0)
                        Execute(commands, NextLine());
                }
            }
            string line;
            while ((line = NextLine()) != null)
                Execute(commands, line);
            return 0;
        }

        private static void Execute(Dictionary<string, MethodInfo> commands, string line)
        {
            string name = line.Trim().TrimStart('_', '.');
            if (name.Length == 0 || string.Equals(name, "REGEN3", StringComparison.OrdinalIgnoreCase))
                return;
            if (!commands.TryGetValue(name, out MethodInfo command))
            {
                Console.Out.Write("Unknown command \"" + name.ToUpperInvariant() + "\".  Press F1 for help.\n");
                return;
            }
            try
            {
                object target = command.IsStatic ? null : Activator.CreateInstance(command.DeclaringType);
                command.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Out.Write("\n; error: " + e.InnerException.Message + "\n");
            }
            Application.DocumentManager.MdiActiveDocument?.Editor.OnEnteringQuiescentState();
        }

        /// <summary>The next command: text a command sent for execution comes before typed input.</summary>
        private static string NextLine()
        {
            Queue<string> pending = Application.DocumentManager.PendingInput;
            while (pending.Count > 0)
            {
                var parts = new List<string>(pending.Dequeue().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries));
                if (parts.Count == 0)
                    continue;
                parts.AddRange(pending);
                pending.Clear();
                for (int i = 1; i < parts.Count; i++)
                    pending.Enqueue(parts[i]);
                return parts[0];
            }
            Console.Out.Write("Command: ");
            return Console.In.ReadLine();
        }

        /// <summary>The commands of the parts' assemblies in the folder, by global name.</summary>
        private static Dictionary<string, MethodInfo> FindCommands(string folder)
        {
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in Directory.GetFiles(folder, "Autodesk.*.dll"))
            {
                Assembly assembly = Assembly.LoadFrom(file);
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type type in types)
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance))
                    {
                        object[] attributes;
                        try
                        {
                            attributes = method.GetCustomAttributes(typeof(CommandMethodAttribute), false);
                        }
                        catch (FileNotFoundException)
                        {
                            continue; // its signature names a library this runtime lacks (WPF under Mono): no command
                        }
                        foreach (CommandMethodAttribute attribute in attributes)
                            commands[attribute.GlobalName] = method;
                    }
                }
            }
            return commands;
        }
    }
}
