// Does the host application's part: loads the parts, builds their plug-in classes and asks what they registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Applications;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.GoogleCalendar;
using CyveTor.Client.Shared.Windows.Win32;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Util.Store;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Office365;
using Plugins.CustomTitle;
using UIAComWrapper;

/// <summary>
/// Exit code 0 after a run, 2 for usage.
/// </summary>
public static class ExampleHost
{
    private const string HostAssembly = "Finkit.ManicTime.Client";

    public static int Main(string[] args)
    {
        if (args.Length == 0)
            return Usage();
        // Options are read from every argument, positionals included.
        Dictionary<string, string> options = ReadOptions(args);
        switch (args[0])
        {
            case "plugins":
                StartPlugins(new ServiceContainer(), Console.Out);
                return 0;
            // With fewer than two arguments after the command this falls to default and prints
            // usage.
            case "document" when args.Length >= 3:
                // The applications and the window are set up before any retriever is asked about
                // them.
                RegisterApplications(options);
                RegisterWindow(args[2], options);
                ServiceContainer host = new ServiceContainer();
                // The rules folder serves as both the common and the local data folder.
                if (options.TryGetValue("titles", out string rules))
                    host.RegisterInstance(new PluginContext { CommonDataFolder = rules, LocalDataFolder = rules });
                StartPlugins(host, TextWriter.Null);
                RegisterTitleRetriever(host);
                AskDocument(host, args[1], args[2], Console.Out);
                return 0;
            case "timeline" when args.Length >= 4:
                ServiceContainer timelineHost = new ServiceContainer();
                // A new temporary folder each run, so nothing stored by an earlier run is read.
                timelineHost.RegisterInstance(new PluginContext { LocalDataFolder = Directory.CreateTempSubdirectory().FullName });
                StartPlugins(timelineHost, TextWriter.Null);
                (Timeline timeline, IDisposable standIn) = OpenTimeline(timelineHost, args[1], options);
                using (standIn)
                    ShowTimeline(timelineHost, timeline, DateTime.Parse(args[2]), DateTime.Parse(args[3]), Console.Out);
                return 0;
            default:
                return Usage();
        }
    }

    private static int Usage()
    {
        Console.Error.WriteLine("usage: plugins | document EXE-PATH TITLE [--autocad DRAWING] [--inventor DOCUMENT] [--automation TREE] [--titles RULES-FOLDER]");
        Console.Error.WriteLine("       timeline TYPE FROM TO [--events FILE] [--token STORED-TOKEN] [--accept SERVICE-TOKEN] [--account FILE --calendars ID,...]");
        return 2;
    }

    private static Dictionary<string, string> ReadOptions(string[] args)
    {
        Dictionary<string, string> options = new Dictionary<string, string>();
        // Stopping one short of the end drops a trailing option with no value. ++i consumes the
        // value so it is never read as an option. A repeated option keeps its last value. Example:
        // document a.exe T --titles r gives {titles: r}.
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
        // Handle 1 is the same handle AskDocument passes to every retriever and provider.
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
        // Null as the third argument leaves out the jump-list retriever.
        PluginContext context = host.GetInstance<PluginContext>();
        if (context.CommonDataFolder != null)
            host.RegisterInstance<IDocumentRetreiver>(new CustomTitleRetreiver(context.CommonDataFolder, context.LocalDataFolder, null));
    }

    /// <summary>Loads every part beside this program and builds each of its [Plugin] classes through the host.</summary>
    public static void StartPlugins(ServiceContainer host, TextWriter output)
    {
        // Registered before any plug-in is built, so plug-ins asking for ILoggerFactory get the
        // null factory.
        host.RegisterInstance<ILoggerFactory>(NullLoggerFactory.Instance);
        TimelineRegistry timelines = host.GetInstance<TimelineRegistry>();
        // Sorting by path fixes the load and output order whatever order the file system lists.
        foreach (string file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll").OrderBy(f => f))
        {
            Assembly part = Assembly.LoadFrom(file);
            // Every file is still loaded; only parts referencing the host are searched for
            // plug-ins.
            if (!part.GetReferencedAssemblies().Any(a => a.Name == HostAssembly))
                continue;
            foreach (Type plugin in LoadableTypes(part).Where(t => t.IsDefined(typeof(PluginAttribute))))
            {
                output.WriteLine($"{plugin.FullName}:");
                // Snapshots taken before the build, so only what this plug-in adds is printed.
                List<object> before = Registered(host).ToList();
                int registeredBefore = timelines.Registered.Count, servicesBefore = host.RegisteredTypes.Count();
                try
                {
                    // Build is generic, so it is invoked through reflection with the plug-in as
                    // type argument. A throwing constructor arrives wrapped in
                    // TargetInvocationException.
                    typeof(IObjectBuilder).GetMethod(nameof(IObjectBuilder.Build)).MakeGenericMethod(plugin).Invoke(host, new object[] { new ConstructorParameter[0] });
                }
                catch (TargetInvocationException e)
                {
                    // Whatever the plug-in registered before throwing is still printed below.
                    output.WriteLine($"  stopped: {Innermost(e)}");
                }
                PrintRegistered(host, output, before);
                // Retrievers and status providers are left out here because PrintRegistered
                // already lists them.
                foreach (Type service in host.RegisteredTypes.Skip(servicesBefore).Except(new[] { typeof(IDocumentRetreiver), typeof(IApplicationStatusProvider) }))
                    output.WriteLine($"  service: {service.FullName}");
                foreach ((string what, string typeName, object value) in timelines.Registered.Skip(registeredBefore))
                    output.WriteLine($"  {what}: {typeName} {Describe(value)}");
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
            // Types that failed to load are null in e.Types and are dropped.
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

    private static string Describe(object registered) => registered switch
    {
        Delegate create => create.Method.ReturnType.Name.Split('`')[0],
        TimelineType type => type.Title,
        SourceType source => $"{source.Title}, order {source.Order}, help tip {source.HelpTopic}: {source.HelpTitle} ({source.GetHelpLink?.Invoke()})",
        _ => registered.GetType().FullName
    };

    /// <summary>Asks every registered retriever and status provider about one window.</summary>
    public static void AskDocument(ServiceContainer host, string executablePath, string title, TextWriter output)
    {
        // WindowHandle 1 matches the window that RegisterWindow set up.
        ApplicationInfo application = new ApplicationInfo { ExecutablePath = executablePath, ProcessName = Path.GetFileNameWithoutExtension(executablePath), Title = title, WindowHandle = 1 };
        foreach (IDocumentRetreiver retriever in host.GetAllInstances<IDocumentRetreiver>())
        {
            string answer;
            // A failing retriever is printed and does not stop the others.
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
        // Status providers get only the process name.
        ActiveProcess process = new ActiveProcess { ProcessName = Path.GetFileNameWithoutExtension(executablePath) };
        foreach (IApplicationStatusProvider provider in host.GetAllInstances<IApplicationStatusProvider>())
            output.WriteLine($"{provider.GetType().FullName}: status {provider.GetApplicationStatus(process, application.WindowHandle)?.ToString() ?? "none"}");
    }

    /// <summary>
    /// Creates a timeline of that type through its registered factory and starts the stand-ins that it
    /// reads: for the Exchange calendar, the calendar service on 127.0.0.1 (its events --events, the token
    /// that it accepts --accept) and the credentials stored on the timeline (--token, valid for an hour); for the
    /// Google calendar, the account's calendars and events (--account), the timeline's calendars (--calendars)
    /// and its credential in the plug-in's data folder (valid for an hour).
    /// </summary>
    public static (Timeline, IDisposable) OpenTimeline(ServiceContainer host, string typeName, Dictionary<string, string> options)
    {
        TimelineRegistry timelines = host.GetInstance<TimelineRegistry>();
        // The first registered type name ending in "/" + the given name wins, so "X" matches
        // "a/X". With no match, the name is used as given.
        Timeline timeline = timelines.CreateTimeline(timelines.Registered.Select(r => r.TypeName).FirstOrDefault(t => t.EndsWith("/" + typeName)) ?? typeName);
        if (timeline is GoogleCalendarTimeline google)
        {
            // A missing option throws KeyNotFoundException.
            CalendarService.AccountFile = options["account"];
            google.CredentialKey = "example";
            google.SetCalendarIds(options["calendars"].Split(','));
            // The stored credential expires 3600 s after now.
            new FileDataStore(host.GetInstance<PluginContext>().LocalDataFolder, true)
                .StoreAsync(google.CredentialKey, new TokenResponse { AccessToken = "stored-token", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
        }
        if (timeline is not ExchangeCalendarTimeline exchange)
            return (timeline, null);
        exchange.AccessToken = options.GetValueOrDefault("token", "stored-token");
        // "o" is the round-trip format.
        exchange.ValidUntilUtc = DateTimeOffset.UtcNow.AddHours(1).ToString("o");
        exchange.SerializedTokenCache = new int[0];
        CalendarServer server = new CalendarServer(options["events"], options.GetValueOrDefault("accept", exchange.AccessToken));
        host.GetInstance<Office365CalendarService>().ServiceAddress = server.Address;
        return (timeline, server);
    }

    /// <summary>Runs the timeline's day view loader over [from, to] and its activity fetcher over the same days, and prints the activities.</summary>
    public static void ShowTimeline(ServiceContainer host, Timeline timeline, DateTime from, DateTime to, TextWriter output)
    {
        TimelineRegistry timelines = host.GetInstance<TimelineRegistry>();
        output.WriteLine("day view:");
        // The search list is printed even when the day view fails, since PrintActivities catches.
        PrintActivities(() => LoadDayView(timelines.Get<IDayViewLoader>(timeline.TypeName), timeline, from, to).Activities, output);
        output.WriteLine("search:");
        // Search treats to as exclusive: from Monday 00:00 to Wednesday 00:00 covers Monday and
        // Tuesday only.
        PrintActivities(() => Search(timelines.Get<IActivityFetcher>(timeline.TypeName), timeline, from, to).ToArray(), output);
    }

    private static void PrintActivities(Func<Activity[]> load, TextWriter output)
    {
        try
        {
            foreach (Activity activity in load())
                output.WriteLine($"  {activity.StartTime:yyyy-MM-dd HH:mm} - {activity.EndTime:yyyy-MM-dd HH:mm}  {activity.DisplayName}");
        }
        catch (Exception e)
        {
            output.WriteLine($"  error: {Innermost(e).GetType().Name}: {Innermost(e).Message}");
        }
    }

    /// <summary>The loader's result for the timeline; a loader that does not call back within five seconds gives a TimeoutException.</summary>
    public static DayViewLoadResult LoadDayView(IDayViewLoader loader, Timeline timeline, DateTime from, DateTime to)
    {
        TaskCompletionSource<DayViewLoadResult> loaded = new TaskCompletionSource<DayViewLoadResult>();
        // The loader gets one timeline mapped to null; its result is read back under the same key.
        loader.BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, from, to, (results, error) =>
        {
            // Try-set, so a second callback is ignored.
            if (error != null)
                loaded.TrySetException(error);
            else
                loaded.TrySetResult(results[timeline]);
        });
        // Result rethrows a loader error inside an AggregateException, which PrintActivities
        // unwraps through Innermost.
        if (!loaded.Task.Wait(TimeSpan.FromSeconds(5)))
            throw new TimeoutException("The day view loader did not call back.");
        return loaded.Task.Result;
    }

    /// <summary>The fetcher's activities for the days of [from, to).</summary>
    public static IEnumerable<Activity> Search(IActivityFetcher fetcher, Timeline timeline, DateTime from, DateTime to) =>
        fetcher.Enumerate(timeline, DateOnly.FromDateTime(from).DayNumber, DateOnly.FromDateTime(to.AddTicks(-1)).DayNumber, "", false);
}
