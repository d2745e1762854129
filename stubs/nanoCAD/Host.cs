// Stand-in of the nanoCAD host program: it loads a plug-in, registers its commands, runs them by name and raises the host's events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HostMgd.ApplicationServices;
using Teigha.Runtime;

namespace NanoCadHost
{
    public static class Host
    {
        static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        static readonly List<IExtensionApplication> applications = new List<IExtensionApplication>();
        static readonly Queue<string> queue = new Queue<string>();
        static Assembly presentationCore;

        /// <summary>What SendStringToExecute has queued and the host has not run yet.</summary>
        public static IReadOnlyCollection<string> Queue => queue.ToArray();
        internal static void Enqueue(string command) => queue.Enqueue(command);

        /// <summary>Opens a new drawing and makes it the active document; the first start also prepares the environment.</summary>
        public static Document Start()
        {
            if (presentationCore == null)
            {
                // WPF is not here: EF Core maps CadColor by reflection and needs only the name of PresentationCore's brush type.
                var builder = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("PresentationCore"), AssemblyBuilderAccess.Run);
                builder.DefineDynamicModule("PresentationCore").DefineType("System.Windows.Media.SolidColorBrush", TypeAttributes.Public).CreateType();
                presentationCore = builder;
                AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name.Split(',')[0] == "PresentationCore" ? presentationCore : null;
            }
            queue.Clear();
            var document = new Document();
            Application.DocumentManager.Activate(document);
            return document;
        }

        /// <summary>Loads the plug-in as NETLOAD does: initializes its extension applications and registers its commands.</summary>
        public static void Load(Assembly plugin)
        {
            Type[] types;
            try { types = plugin.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var type in types)
            {
                try
                {
                    foreach (var method in type.GetMethods())
                        foreach (CommandMethodAttribute attribute in method.GetCustomAttributes(typeof(CommandMethodAttribute), false))
                            commands[attribute.GlobalName] = method;
                    if (!typeof(IExtensionApplication).IsAssignableFrom(type) || type.IsAbstract)
                        continue;
                }
                catch (System.Exception e) when (e is TypeLoadException || e is FileNotFoundException)
                {
                    continue; // a type that needs WPF, which is not here
                }
                var application = (IExtensionApplication)Activator.CreateInstance(type);
                applications.Add(application);
                application.Initialize();
            }
        }

        /// <summary>Runs one command by name, reporting what it throws, then lets the host go idle.</summary>
        public static void Execute(string name)
        {
            Run(name);
            Idle();
        }

        static void Run(string name)
        {
            if (!commands.TryGetValue(name, out var method))
            {
                Console.WriteLine($"\nНеизвестная команда \"{name}\".");
                return;
            }
            try
            {
                // A new object is made on every run of an instance command, where nanoCAD keeps
                // one per document.
                method.Invoke(method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType), null);
            }
            catch (System.Exception e)
            {
                var cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.WriteLine($"\nОшибка в команде {name}: {cause.GetType().Name}: {cause.Message}");
            }
        }

        /// <summary>The host is idle: it raises EnteringQuiescentState and runs what was queued, until nothing is left.</summary>
        public static void Idle()
        {
            while (true)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.RaiseEnteringQuiescentState();
                if (queue.Count == 0) return;
                foreach (string name in queue.Dequeue().Split('\n').Select(s => s.Trim()).Where(s => s.Length > 0))
                    Run(name);
            }
        }

        /// <summary>Reads command names from the input and runs them; the end of input unloads the plug-in.</summary>
        public static void RunCommandLine(TextReader input)
        {
            Idle();
            string line;
            while ((line = input.ReadLine()) != null)
                if (line.Trim().Length > 0) Execute(line.Trim());
            foreach (var application in applications) application.Terminate();
        }
    }
}
