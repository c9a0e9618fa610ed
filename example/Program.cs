// Does the host application's part: loads the parts, builds their plug-in classes and asks what they registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Applications;
using CyveTor.Client.Shared.Windows.Win32;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Plugins.CustomTitle;
using UIAComWrapper;

public static class ExampleHost
{
    private const string HostAssembly = "Finkit.ManicTime.Client";

    public static int Main(string[] args)
    {
        if (args.Length == 0)
            return Usage();
        Dictionary<string, string> options = ReadOptions(args);
        switch (args[0])
        {
            case "plugins":
                StartPlugins(new ServiceContainer(), Console.Out);
                return 0;
            case "document" when args.Length >= 3:
                RegisterApplications(options);
                RegisterWindow(args[2], options);
                ServiceContainer host = new ServiceContainer();
                if (options.TryGetValue("titles", out string rules))
                    host.RegisterInstance(new PluginContext { CommonDataFolder = rules, LocalDataFolder = rules });
                StartPlugins(host, TextWriter.Null);
                RegisterTitleRetriever(host);
                AskDocument(host, args[1], args[2], Console.Out);
                return 0;
            default:
                return Usage();
        }
    }

    private static int Usage()
    {
        Console.Error.WriteLine("usage: plugins | document EXE-PATH TITLE [--autocad DRAWING] [--inventor DOCUMENT] [--automation TREE] [--titles RULES-FOLDER]");
        return 2;
    }

    private static Dictionary<string, string> ReadOptions(string[] args)
    {
        Dictionary<string, string> options = new Dictionary<string, string>();
        for (int i = 0; i < args.Length - 1; i++)
            if (args[i].StartsWith("--"))
                options[args[i].Substring(2)] = args[++i];
        return options;
    }

    private static void RegisterApplications(Dictionary<string, string> options)
    {
        if (options.TryGetValue("autocad", out string drawing))
            RunningObjectTable.Register("AutoCAD.Application", new AutoCadApplication(drawing));
        if (options.TryGetValue("inventor", out string document))
            RunningObjectTable.Register("Inventor.Application", new InventorApplication(document));
    }

    /// <summary>Opens the window that the document command asks about: its caption, and its automation tree when given.</summary>
    private static void RegisterWindow(string title, Dictionary<string, string> options)
    {
        User32.SetWindowText(1, title);
        if (options.TryGetValue("automation", out string tree))
            AutomationTree.Load(1, tree);
    }

    /// <summary>
    /// The title-rules plug-in stops at hidden values before it registers its retriever: builds that retriever as
    /// the plug-in does, with the folders of its context, without the jump-list retriever.
    /// </summary>
    private static void RegisterTitleRetriever(ServiceContainer host)
    {
        PluginContext context = host.GetInstance<PluginContext>();
        if (context.CommonDataFolder != null)
            host.RegisterInstance<IDocumentRetreiver>(new CustomTitleRetreiver(context.CommonDataFolder, context.LocalDataFolder, null));
    }

    /// <summary>Loads every part beside this program and builds each of its [Plugin] classes through the host.</summary>
    public static void StartPlugins(ServiceContainer host, TextWriter output)
    {
        host.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f))
        {
            Assembly part = Assembly.LoadFrom(file);
            if (!part.GetReferencedAssemblies().Any(a => a.Name == HostAssembly))
                continue;
            foreach (Type plugin in LoadableTypes(part).Where(t => t.IsDefined(typeof(PluginAttribute))))
            {
                output.WriteLine($"{plugin.FullName}:");
                List<object> before = Registered(host).ToList();
                try
                {
                    typeof(IObjectBuilder).GetMethod(nameof(IObjectBuilder.Build)).MakeGenericMethod(plugin).Invoke(host, null);
                }
                catch (TargetInvocationException e)
                {
                    output.WriteLine($"  stopped: {Innermost(e)}");
                }
                PrintRegistered(host, output, before);
            }
        }
    }

    private static IEnumerable<Type> LoadableTypes(Assembly part)
    {
        try
        {
            return part.GetTypes();
        }
        catch (ReflectionTypeLoadException e)
        {
            return e.Types.Where(t => t != null);
        }
    }

    private static Exception Innermost(Exception e)
    {
        while (e.InnerException != null)
            e = e.InnerException;
        return e;
    }

    private static IEnumerable<object> Registered(ServiceContainer host) =>
        host.GetAllInstances<IDocumentRetreiver>().Cast<object>().Concat(host.GetAllInstances<IApplicationStatusProvider>());

    private static void PrintRegistered(ServiceContainer host, TextWriter output, List<object> before)
    {
        foreach (object service in Registered(host).Except(before))
            output.WriteLine($"  {(service is IDocumentRetreiver ? "document retriever" : "status provider")}: {service.GetType().FullName}");
    }

    /// <summary>Asks every registered retriever and status provider about one window.</summary>
    public static void AskDocument(ServiceContainer host, string executablePath, string title, TextWriter output)
    {
        ApplicationInfo application = new ApplicationInfo { ExecutablePath = executablePath, ProcessName = Path.GetFileNameWithoutExtension(executablePath), Title = title, WindowHandle = 1 };
        foreach (IDocumentRetreiver retriever in host.GetAllInstances<IDocumentRetreiver>())
        {
            string answer;
            try
            {
                DocumentInfo document = retriever.GetDocument(application);
                answer = document == null ? "none" : $"name={document.DocumentName} path={document.DocumentPath} type={document.DocumentType} group={document.DocumentGroupName}";
            }
            catch (Exception e)
            {
                answer = $"error: {e.GetType().Name}: {e.Message}";
            }
            output.WriteLine($"{retriever.GetType().FullName}: {answer}");
        }
        ActiveProcess process = new ActiveProcess { ProcessName = Path.GetFileNameWithoutExtension(executablePath) };
        foreach (IApplicationStatusProvider provider in host.GetAllInstances<IApplicationStatusProvider>())
            output.WriteLine($"{provider.GetType().FullName}: status {provider.GetApplicationStatus(process, application.WindowHandle)?.ToString() ?? "none"}");
    }
}
