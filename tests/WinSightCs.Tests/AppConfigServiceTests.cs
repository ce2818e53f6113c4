using WinSightCs.Services;

namespace WinSightCs.Tests;

/// <summary>
/// Load reads Config/ beside the running assembly, so each test writes its files there and
/// removes them afterwards.
/// </summary>
public sealed class AppConfigServiceTests : IDisposable
{
    private readonly string _configDir = Path.Combine(AppContext.BaseDirectory, "Config");

    public AppConfigServiceTests() => Directory.CreateDirectory(_configDir);

    /// <summary>
    /// Recursive delete clears every file under Config/, so no test's files reach the next one.
    /// </summary>
    public void Dispose() => Directory.Delete(_configDir, recursive: true);

    private void Write(string name, string json) => File.WriteAllText(Path.Combine(_configDir, name), json);

    [Fact]
    public void Load_MergesLocalFileOverBaseFile_BlankOrMissingValuesKeepTheEarlierOne()
    {
        Write("appsettings.json", """{ "Links": { "Website": "https://base.example", "Discord": "https://discord.example/base", "GitLab": "https://gitlab.example/base" } }""");
        // The local Website is trimmed. The whitespace-only Discord counts as blank and keeps the
        // base value. GitLab and SupportEmail are absent here, so the earlier values stay.
        Write("appsettings.local.json", """{ "Links": { "Website": "  https://local.example  ", "Discord": "  " } }""");

        var links = AppConfigService.Load().Links;

        Assert.Equal("https://local.example", links.Website);
        Assert.Equal("https://discord.example/base", links.Discord);
        Assert.Equal("https://gitlab.example/base", links.GitLab);
        Assert.Equal(AppSettings.Default.Links.SupportEmail, links.SupportEmail);
    }

    [Fact]
    public void Load_BrokenFile_LeavesTheDefaults()
    {
        // Truncated JSON must not throw out of Load.
        Write("appsettings.json", """{ "Links": { "Website": """);

        var links = AppConfigService.Load().Links;

        Assert.Equal(AppSettings.Default.Links.Website, links.Website);
        Assert.Equal(AppSettings.Default.Links.Discord, links.Discord);
    }
}
