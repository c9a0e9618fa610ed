/*
 * Registers the plugin's document retriever with the host and prepares its rules file at startup.
 * The constructor builds the jump-list retriever, hands it to the custom-title retriever, and
 * registers that as an IDocumentRetreiver. It then moves any rules file from the plugin settings
 * folder into the common rules path, writes the defaults if no file exists, and applies the
 * jump-list setting. A settings subscription re-applies that setting on each change, and Dispose
 * releases the subscription before the retriever.
 */
using System;
using System.IO;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using static Finkit.ManicTime.Shared.ObservableExtensions;

namespace Plugins.CustomTitle;

[Plugin]
// ReSharper disable once UnusedType.Global
public class PluginRegistrator : IDisposable
{
    /// <summary>
    /// Owned by this class: it is the registered document retriever and is disposed in Dispose.
    /// </summary>
    private readonly CustomTitleRetreiver _customTitleRetreiver;
    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
    private readonly IDisposable _settingsChanged;

    // ReSharper disable once UnusedMember.Global
    public PluginRegistrator(GlobalAppSettings appSettings, IServiceRegistry serviceRegistry, PluginContext pluginContext)
    {
        var settings = appSettings.GetPluginSettings(true);

        _jumpListRecentFileRetriever = new JumpListRecentFileRetriever();

        // The retriever must exist before migration, since its common rules file is the migration target
        // and the default-file path.
        serviceRegistry.RegisterInstance((IDocumentRetreiver)(_customTitleRetreiver = new CustomTitleRetreiver(pluginContext.CommonDataFolder, pluginContext.LocalDataFolder, _jumpListRecentFileRetriever)));

        MigrateRulesFile(Path.Combine(settings.GetDataFolder(), StringResources.Lookup(18742)), _customTitleRetreiver.GetCommonRulesFilePath());
        CreateDefaultRulesFileIfMissing(_customTitleRetreiver.GetCommonRulesFilePath());
        ConfigureRecentFileCache(settings);
        _settingsChanged = appSettings.SafeSubscribe(ConfigureRecentFileCache);
    }

    private void ConfigureRecentFileCache(IGlobalAppSettingsSnapshot settings)
    {
        // A missing setting reads as null, so the jump-list lookup stays disabled.
        var jumpListEnabled = settings.Get<bool?>(StringResources.Lookup(18718));
        _jumpListRecentFileRetriever.SetIsEnabled(jumpListEnabled ?? false);
    }

    /// <summary>
    /// Errors are logged and not rethrown, so a failed migration does not stop the plugin from
    /// registering.
    /// </summary>
    private void MigrateRulesFile(string oldFile, string newFile)
    {
        try
        {
            if (!File.Exists(oldFile))
                return;

            // An old file that holds only the default rules has no user edits, so it is deleted
            // instead of copied.
            if (File.ReadAllText(oldFile) == Resource.DefaultRules)
            {
                File.Delete(oldFile);
                return;
            }

            // An edited common file is kept and the old file is left in place. A common file that
            // still holds the defaults is replaced with the old file's rules.
            if (File.Exists(newFile))
            {
                if (File.ReadAllText(newFile) != Resource.DefaultRules)
                    return;

                File.Delete(newFile);
                File.Copy(oldFile, newFile);
                return;
            }

            // The copy needs the target folder to exist first, and on a first run it may not.
            EnsureDirectoryExists(newFile);
            File.Copy(oldFile, newFile);
        }
        catch (Exception exc)
        {
            Log.Error(exc);
        }
    }

    /// <summary>
    /// Writes the embedded defaults only when no rules file exists, so user edits survive restarts.
    /// Any failure is logged.
    /// </summary>
    private void CreateDefaultRulesFileIfMissing(string rulesFile)
    {
        try
        {
            if (File.Exists(rulesFile))
                return;

            EnsureDirectoryExists(rulesFile);
            File.WriteAllText(rulesFile, Resource.DefaultRules);
            Log.Info(StringResources.Lookup(18788), rulesFile);
        }
        catch (Exception exc)
        {
            Log.Error(exc);
        }
    }

    private static void EnsureDirectoryExists(string file)
    {
        var directory = Path.GetDirectoryName(file);
        // GetDirectoryName returns null for a root path, and then no folder is created.
        if (directory != null && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
    }

    public void Dispose()
    {
        _settingsChanged?.Dispose();
        _customTitleRetreiver.Dispose();
    }
}
