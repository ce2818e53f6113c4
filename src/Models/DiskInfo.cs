namespace WinSightCs.Models;

/// <summary>
/// Sizes are in GiB, rounded to two decimals.
/// </summary>
public class DiskInfo
{
    public string? Id { get; set; }
    public double TotalGB { get; set; }
    public double FreeGB { get; set; }
}
