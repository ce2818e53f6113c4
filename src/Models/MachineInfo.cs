namespace WinSightCs.Models;

public class MachineInfo
{
    public string ProductName { get; set; } = "Unknown";
    public string ProductId { get; set; } = "Unknown";
    public string ProductKey { get; set; } = "Unavailable";
    public string OemKey { get; set; } = "Unavailable";

    /// <summary>
    /// Shows only the last five characters of the key.
    /// </summary>
    public string ProductKeyMasked => MaskKey(ProductKey);

    public string OemKeyMasked => MaskKey(OemKey);

    public string Activation { get; set; } = "Unknown";
    public string ActivationDescription { get; set; } = "Unknown";
    public string InstalledKeySuffix { get; set; } = "";

    public string InstallDate { get; set; } = "Unknown";
    public string BuildLab { get; set; } = "Unknown";
    public string EditionId { get; set; } = "Unknown";
    public string WindowsDir { get; set; } = "Unknown";
    public string SystemRoot { get; set; } = "Unknown";
    public string DisplayVersion { get; set; } = "Unknown";
    public string OsBuild { get; set; } = "Unknown";
    public string LicenseChannel { get; set; } = "Not available";
    public string ProductKeyChannel { get; set; } = "Not available";
    public string UserName { get; set; } = Environment.UserName;
    public string ComputerName { get; set; } = Environment.MachineName;
    public string OsArch { get; set; } = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
    public string SystemType { get; set; } = "Unknown";
    public string DeviceGuid { get; set; } = "Unknown";
    public string PenTouch { get; set; } = "";
    public string StorageLine { get; set; } = "";
    public string IpAddress { get; set; } = "Unknown";
    public string MacAddress { get; set; } = "Unavailable";
    public string MacMasked => MaskMac(MacAddress);
    public string CpuName { get; set; } = "Unknown";
    public string PrimaryGpu { get; set; } = "Unknown";
    public string GpuDriverVersion { get; set; } = "Unknown";
    public string GpuDriverDate { get; set; } = "Unknown";
    public List<GpuInfo> Gpus { get; set; } = new();
    public List<DiskInfo> Disks { get; set; } = new();
    public string Motherboard { get; set; } = "Unknown";
    public string Uptime { get; set; } = "Unknown";
    public string BatteryPercentage { get; set; } = "Unknown";
    public string BatteryState { get; set; } = "Not Available";
    public string LastWindowsUpdate { get; set; } = "Unknown";

    public int? CpuMaxMhz { get; set; }
    public double? TotalRamGiB { get; set; }
    public int? TotalRamRoundedGiB { get; set; }

    /// <summary>
    /// Assumes a real key has at least five characters; a shorter one throws.
    /// </summary>
    private static string MaskKey(string s) =>
        string.IsNullOrWhiteSpace(s) || s == "Unavailable" ? "Unavailable" : "*****-*****-*****-*****-" + s[^5..];

    /// <summary>
    /// Keeps the first eight characters, e.g. "00:1A:2B:3C:4D:5E" becomes "00:1A:2B-**-**-**".
    /// </summary>
    private static string MaskMac(string s) =>
        string.IsNullOrWhiteSpace(s) || s == "Unavailable" ? "Unavailable" :
        s.Length >= 8 ? s[..8] + "-**-**-**" : "Unavailable";
}
