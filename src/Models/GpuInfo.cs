namespace WinSightCs.Models;

public class GpuInfo
{
    public string? Name { get; set; }
    /// <summary>
    /// Text in MB: empty when under 1 MB, null when the size was unreadable.
    /// </summary>
    public string? VramMB { get; set; }
    public string? Driver { get; set; }
}
