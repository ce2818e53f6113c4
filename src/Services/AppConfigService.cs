/*
 * Loads link settings by starting from built-in defaults and overlaying two optional JSON files
 * from a Config folder beside the app's base directory. The shared file is applied first and the
 * local one second, so a non-blank local value wins. Only non-blank incoming values replace
 * existing ones, and they are stored trimmed. A read or parse failure stops the loading but keeps
 * whatever was merged before it.
 */
using System.IO;
using System.Text.Json;

namespace WinSightCs.Services;

public sealed class AppSettings
{
    public AppLinkSettings Links { get; set; } = new();

    /// <summary>
    /// Each access creates a new instance. Merge changes its argument in place, so a shared default
    /// would carry one load's values into the next.
    /// </summary>
    public static AppSettings Default => new()
    {
        Links = new AppLinkSettings
        {
            Website = "https://winsight.example",
            GitLab = "https://gitlab.com/example-dev/WinSightCs",
            Creator = "https://creator.example",
            Donate = "https://www.paypal.com/donate/?hosted_button_id=YOUR_BUTTON_ID",
            DonateLabel = "Donate WinSight",
            SupportEmail = "support@winsight.example",
            Discord = "https://discord.gg/YOUR_INVITE_CODE"
        }
    };
}

public sealed class AppLinkSettings
{
    public string Website { get; set; } = "";
    public string GitLab { get; set; } = "";
    public string Creator { get; set; } = "";
    public string Donate { get; set; } = "";
    public string DonateLabel { get; set; } = "";
    public string SupportEmail { get; set; } = "";
    public string Discord { get; set; } = "";
}

public static class AppConfigService
{
    public static AppSettings Load()
    {
        var settings = AppSettings.Default;

        try
        {
            var baseDir = AppContext.BaseDirectory;
            var cfgDir = Path.Combine(baseDir, "Config");
            var configPath = Path.Combine(cfgDir, "appsettings.json");
            var localPath = Path.Combine(cfgDir, "appsettings.local.json");

            // Merge returns the same object it changed, so reassigning settings only keeps the
            // flow explicit.
            settings = Merge(settings, TryRead(configPath));
            settings = Merge(settings, TryRead(localPath));
        }
        catch
        {
            // Keep defaults if configuration files are missing or invalid.
        }

        return settings;
    }

    /// <summary>
    /// Returns null for a missing file, and Deserialize can also return null for a JSON null
    /// literal. Merge treats both as "no overrides". Malformed JSON throws here and is caught in
    /// Load.
    /// </summary>
    private static AppSettings? TryRead(string path)
    {
        if (!File.Exists(path))
        {
            return null;
        }

        var raw = File.ReadAllText(path);
        // Property names match without regard to case, and comments and trailing commas are
        // accepted, so hand-edited config files still parse.
        return JsonSerializer.Deserialize<AppSettings>(raw, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        });
    }

    private static AppSettings Merge(AppSettings current, AppSettings? incoming)
    {
        if (incoming is null)
        {
            return current;
        }

        // A file containing "links": null leaves Links null after deserialization, so both sides
        // are filled in before their properties are read.
        current.Links ??= new AppLinkSettings();
        incoming.Links ??= new AppLinkSettings();
        current.Links.Website = UseFallback(incoming.Links.Website, current.Links.Website);
        current.Links.GitLab = UseFallback(incoming.Links.GitLab, current.Links.GitLab);
        current.Links.Creator = UseFallback(incoming.Links.Creator, current.Links.Creator);
        current.Links.Donate = UseFallback(incoming.Links.Donate, current.Links.Donate);
        current.Links.DonateLabel = UseFallback(incoming.Links.DonateLabel, current.Links.DonateLabel);
        current.Links.SupportEmail = UseFallback(incoming.Links.SupportEmail, current.Links.SupportEmail);
        current.Links.Discord = UseFallback(incoming.Links.Discord, current.Links.Discord);

        return current;
    }

    private static string UseFallback(string? value, string fallback)
    {
        // Example: "  x  " becomes "x", while "" or "   " keeps the fallback.
        return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
    }
}
