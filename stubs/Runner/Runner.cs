// The start: stands in for the CAD host's part in running the plug-ins. It opens one drawing and
// the plant project whose folder the command line names (then the drawings named after it, which
// must have been saved in this process), loads the parts' assemblies from its own folder, finds
// their commands by the command attribute, and reads commands and prompt answers from standard
// input, one per line; after each command the active editor enters its quiescent state. The
// editor's messages and the debug output go to standard output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.ZenlaTro.PlantInstance;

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
            for (int i = 1; i < args.Length; i++)
            {
                Database drawing = new Database(false, true);
                drawing.ReadDwgFile(args[i], FileShare.ReadWrite, true, "");
                Application.DocumentManager.Open(drawing, drawing.Filename);
            }
            Dictionary<string, MethodInfo> commands = FindCommands(AppDomain.CurrentDomain.BaseDirectory);
            string line;
            while ((line = NextLine()) != null)
            {
                string name = line.Trim().TrimStart('_', '.');
                if (name.Length == 0)
                    continue;
                if (!commands.TryGetValue(name, out MethodInfo command))
                {
                    Console.Out.Write("Unknown command \"" + name.ToUpperInvariant() + "\".  Press F1 for help.\n");
                    continue;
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
            return 0;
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
            foreach (string file in Directory.GetFiles(folder, "0*.dll"))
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
