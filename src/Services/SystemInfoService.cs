using System.Diagnostics;
using System.Globalization;
using System.Management;
using Microsoft.Win32;
using WinSightCs.Models;

namespace WinSightCs.Services;

/// <summary>
/// Gathers a MachineInfo snapshot from the registry, WMI and, when needed, PowerShell; every probe
/// fails silently and leaves the model's default text in place.
/// </summary>
public class SystemInfoService
{
    /// <summary>
    /// Order matters only for licensing: ReadLicensing overwrites Activation and the key fields,
    /// and no later step touches them.
    /// </summary>
    public MachineInfo Collect()
    {
        var m = new MachineInfo();
        ReadRegistryBasics(m);
        ReadLicensing(m);
        ReadHardwareAndSystem(m);
        ReadLastWindowsUpdate(m);
        // A missing key or value keeps DeviceGuid at its default "Unknown".
        using var crypto = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        m.DeviceGuid = crypto?.GetValue("MachineGuid")?.ToString() ?? m.DeviceGuid;
        TryFillStorageLine(m);
        return m;
    }

    private static void ReadRegistryBasics(MachineInfo m)
    {
        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
        if (key is null)
            return;

        m.ProductName = key.GetValue("ProductName") as string ?? m.ProductName;
        m.ProductId = key.GetValue("ProductID") as string ?? m.ProductId;
        m.BuildLab = key.GetValue("BuildLabEx") as string ?? m.BuildLab;
        m.EditionId = key.GetValue("EditionID") as string ?? m.EditionId;
        m.WindowsDir = key.GetValue("PathName") as string ?? m.WindowsDir;
        m.SystemRoot = key.GetValue("SystemRoot") as string ?? m.SystemRoot;

        var installEpoch = key.GetValue("InstallDate")?.ToString();
        // InstallDate holds Unix seconds; zero or unparsable text leaves "Unknown". Example:
        // 1700000000 is shown as local time in the dd.MM.yyyy HH:mm:ss form.
        if (long.TryParse(installEpoch, out var epoch) && epoch > 0)
        {
            var dt = DateTimeOffset.FromUnixTimeSeconds(epoch).LocalDateTime;
            m.InstallDate = dt.ToString("dd.MM.yyyy HH:mm:ss");
        }

        var display = key.GetValue("DisplayVersion") as string;
        // ReleaseId is read only when DisplayVersion is missing or blank.
        if (string.IsNullOrWhiteSpace(display))
            display = key.GetValue("ReleaseId") as string;
        m.DisplayVersion = string.IsNullOrWhiteSpace(display) ? "Unknown" : display;

        var build = key.GetValue("CurrentBuildNumber")?.ToString();
        var ubr = key.GetValue("UBR")?.ToString();
        // Build and UBR are joined with a dot, e.g. "22631" and "3447" give "22631.3447"; with no
        // build number the BuildLabEx text is used instead.
        m.OsBuild = !string.IsNullOrWhiteSpace(build)
            ? (!string.IsNullOrWhiteSpace(ubr) ? $"{build}.{ubr}" : build)
            : m.BuildLab;

        // Both spellings of the value name are tried.
        var digitalProduct = key.GetValue("DigitalProductId") ?? key.GetValue("DigitalProductID");
        if (digitalProduct is byte[] raw)
        {
            try
            {
                // The decoder gets a copy of the bytes, so nothing it does to the array reaches
                // the registry value; any exception it throws becomes "Unavailable".
                m.ProductKey = ProductKeyDecoder.Decode((byte[])raw.Clone());
            }
            catch
            {
                m.ProductKey = "Unavailable";
            }
        }
    }

    private static void ReadLicensing(MachineInfo m)
    {
        using var sppKey = Registry.LocalMachine.OpenSubKey(
            @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\SoftwareProtectionPlatform");
        if (sppKey is not null)
        {
            m.LicenseChannel = sppKey.GetValue("Channel")?.ToString() ?? "Not available";
            m.ProductKeyChannel = sppKey.GetValue("ProductKeyChannel")?.ToString() ?? "Not available";
        }

        try
        {
            using var searcher = new ManagementObjectSearcher("root\\cimv2",
                "SELECT OA3xOriginalProductKey FROM SoftwareLicensingService");
            // Only the first row is read; a blank OEM key leaves "Unavailable".
            foreach (ManagementObject obj in searcher.Get())
            {
                var oem = obj["OA3xOriginalProductKey"]?.ToString();
                if (!string.IsNullOrWhiteSpace(oem))
                    m.OemKey = oem;
                break;
            }
        }
        catch
        {
            /* ignorar */
        }

        var windowsProductFound = false;
        var windowsProductActivated = false;
        try
        {
            using var searcher = new ManagementObjectSearcher("root\\cimv2",
                "SELECT LicenseStatus, Description, PartialProductKey, Name FROM SoftwareLicensingProduct WHERE ApplicationID='55c92734-d682-4d71-983e-d6ec3f16059f' AND PartialProductKey IS NOT NULL");
            foreach (ManagementObject obj in searcher.Get())
            {
                windowsProductFound = true;
                var code = obj["LicenseStatus"]?.ToString();
                var act = ActivationFromCode(code);
                var desc = obj["Description"]?.ToString();
                var suffix = obj["PartialProductKey"]?.ToString();

                // An unrecognised status code whose description contains "licensed" still counts
                // as activated.
                if (act == "Unknown" && !string.IsNullOrWhiteSpace(desc) &&
                    desc.Contains("licensed", StringComparison.OrdinalIgnoreCase))
                    act = "Activated";

                // The first activated row wins and ends the loop; before that, each later row
                // overwrites the fields from the row before it.
                if (code == "1")
                {
                    m.Activation = "Activated";
                    if (!string.IsNullOrWhiteSpace(desc))
                        m.ActivationDescription = desc;
                    if (!string.IsNullOrWhiteSpace(suffix))
                        m.InstalledKeySuffix = suffix;
                    windowsProductActivated = true;
                    break;
                }

                if (!windowsProductActivated)
                {
                    m.Activation = act;
                    if (!string.IsNullOrWhiteSpace(desc))
                        m.ActivationDescription = desc;
                    if (!string.IsNullOrWhiteSpace(suffix))
                        m.InstalledKeySuffix = suffix;
                }
            }
        }
        catch
        {
            /* ignorar */
        }

        // Falls back to the licensing service's status when no keyed product was found or the
        // result stayed "Unknown"; the fallback may set "Unknown" again.
        if (!windowsProductFound || string.Equals(m.Activation, "Unknown", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                using var svcSearcher = new ManagementObjectSearcher("root\\cimv2",
                    "SELECT LicenseStatus FROM SoftwareLicensingService");
                foreach (ManagementObject obj in svcSearcher.Get())
                {
                    m.Activation = ActivationFromCode(obj["LicenseStatus"]?.ToString());
                    break;
                }
            }
            catch
            {
                /* ignorar */
            }
        }
    }

    private static void ReadHardwareAndSystem(MachineInfo m)
    {
        try
        {
            using var cpu = new ManagementObjectSearcher("SELECT Name, MaxClockSpeed FROM Win32_Processor");
            foreach (ManagementObject row in cpu.Get())
            {
                m.CpuName = row["Name"]?.ToString() ?? m.CpuName;
                if (int.TryParse(row["MaxClockSpeed"]?.ToString(), out var mhz))
                    m.CpuMaxMhz = mhz;
                break;
            }
        }
        catch
        {
            /* ignorar */
        }

        try
        {
            using var cs = new ManagementObjectSearcher("SELECT TotalPhysicalMemory, SystemType FROM Win32_ComputerSystem");
            foreach (ManagementObject row in cs.Get())
            {
                if (ulong.TryParse(row["TotalPhysicalMemory"]?.ToString(), out var bytes))
                {
                    // 1073741824 is 2^30, so results are GiB: 17179869184 bytes gives 16.0 and 16.
                    m.TotalRamGiB = Math.Round(bytes / 1073741824.0, 1);
                    m.TotalRamRoundedGiB = (int)Math.Round(bytes / 1073741824.0);
                }

                m.SystemType = row["SystemType"]?.ToString() ?? m.SystemType;
                break;
            }
        }
        catch
        {
            /* ignorar */
        }

        try
        {
            using var mb = new ManagementObjectSearcher("SELECT Manufacturer, Product FROM Win32_BaseBoard");
            foreach (ManagementObject row in mb.Get())
            {
                m.Motherboard = $"{row["Manufacturer"]} {row["Product"]}".Trim();
                break;
            }
        }
        catch
        {
            /* ignorar */
        }

        try
        {
            using var os = new ManagementObjectSearcher("SELECT LastBootUpTime, LocalDateTime FROM Win32_OperatingSystem");
            foreach (ManagementObject row in os.Get())
            {
                var boot = ParseWmiDate(row["LastBootUpTime"]?.ToString());
                var local = ParseWmiDate(row["LocalDateTime"]?.ToString());
                // Uptime stays "Unknown" when either time cannot be parsed or the clock reads
                // earlier than the boot time.
                if (boot is null || local is null || local < boot)
                    break;

                var span = local.Value - boot.Value;
                // Whole days followed by the hours and minutes left over, e.g. 2.5 days becomes
                // "2d 12h 0m".
                m.Uptime = $"{(int)span.TotalDays}d {span.Hours}h {span.Minutes}m";
                break;
            }
        }
        catch
        {
            /* ignorar */
        }

        try
        {
            using var disk =
                new ManagementObjectSearcher("SELECT DeviceID, Size, FreeSpace FROM Win32_LogicalDisk WHERE DriveType=3");
            foreach (ManagementObject row in disk.Get())
            {
                if (row["DeviceID"] is null)
                    continue;
                if (!double.TryParse(row["Size"]?.ToString(), out var size))
                    continue;
                if (!double.TryParse(row["FreeSpace"]?.ToString(), out var free))
                    continue;

                m.Disks.Add(new DiskInfo
                {
                    Id = row["DeviceID"]!.ToString()!,
                    TotalGB = Math.Round(size / 1073741824.0, 2),
                    FreeGB = Math.Round(free / 1073741824.0, 2)
                });
            }
        }
        catch
        {
            /* ignorar */
        }

        try
        {
            using var vid = new ManagementObjectSearcher("SELECT Name, AdapterRAM, DriverVersion, DriverDate FROM Win32_VideoController");
            var first = true;
            foreach (ManagementObject row in vid.Get())
            {
                var name = row["Name"]?.ToString() ?? "Unknown";
                string? vram = null;
                if (long.TryParse(row["AdapterRAM"]?.ToString(), out var ram))
                {
                    // A negative value is read as an unsigned 32-bit number, so -1 becomes
                    // 4294967295, which is 4095 MB.
                    if (ram < 0)
                        ram += (long)Math.Pow(2, 32);
                    var mb = ram / 1048576;
                    // A size under 1 MB gives an empty string; an unparsable value leaves null.
                    vram = mb > 0 ? mb.ToString() : "";
                }

                var driver = row["DriverVersion"]?.ToString();
                m.Gpus.Add(new GpuInfo { Name = name, VramMB = vram, Driver = driver });
                // Only the first adapter listed fills the primary GPU fields.
                if (first)
                {
                    m.PrimaryGpu = name;
                    m.GpuDriverVersion = driver ?? "Unknown";
                    var gpuDriverDt = ParseWmiDate(row["DriverDate"]?.ToString());
                    m.GpuDriverDate = gpuDriverDt?.ToString("dd-MM-yyyy") ?? "Unknown";
                    first = false;
                }
            }
        }
        catch
        {
            /* ignorar */
        }

        try
        {
            using var batt = new ManagementObjectSearcher(
                "SELECT EstimatedChargeRemaining, BatteryStatus FROM Win32_Battery");
            var hasBatt = false;
            foreach (ManagementObject row in batt.Get())
            {
                hasBatt = true;
                m.BatteryPercentage = row["EstimatedChargeRemaining"]?.ToString() ?? "Unknown";
                m.BatteryState = BatteryStateFromCode(row["BatteryStatus"]?.ToString());
                break;
            }

            // A machine with no battery rows shows "Not Available" rather than keeping defaults.
            if (!hasBatt)
            {
                m.BatteryPercentage = "Unknown";
                m.BatteryState = "Not Available";
            }
        }
        catch
        {
            /* ignorar */
        }

        try
        {
            using var net = new ManagementObjectSearcher(
                "SELECT MACAddress, IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE");
            foreach (ManagementObject row in net.Get())
            {
                m.MacAddress = row["MACAddress"]?.ToString() ?? m.MacAddress;
                var ips = row["IPAddress"] as string[];
                // With no address list, the MAC is kept but the IP stays at its default.
                if (ips is null)
                    break;
                // IPv4 is preferred by skipping anything that contains a colon; failing that, the
                // first address is used.
                m.IpAddress = ips.FirstOrDefault(a => !a.Contains(':')) ?? ips.FirstOrDefault() ??
                              m.IpAddress;
                break;
            }
        }
        catch
        {
            /* ignorar */
        }

        try
        {
            using var touch = new ManagementObjectSearcher(
                "SELECT Name FROM Win32_PnPEntity WHERE Name LIKE '%Touch Screen%' OR Name LIKE '%Pen%'");
            var hasTouch = false;
            var hasPen = false;
            foreach (ManagementObject row in touch.Get())
            {
                var n = row["Name"]?.ToString() ?? "";
                if (n.Contains("Touch", StringComparison.OrdinalIgnoreCase))
                    hasTouch = true;
                if (n.Contains("Pen", StringComparison.OrdinalIgnoreCase))
                    hasPen = true;
            }

            if (hasTouch && hasPen)
                m.PenTouch = "Pen and touch support.";
            else if (hasTouch)
                m.PenTouch = "Touch support.";
            else if (hasPen)
                m.PenTouch = "Pen support.";
            else
                m.PenTouch = "";
        }
        catch
        {
            /* ignorar */
        }
    }

    private static void ReadLastWindowsUpdate(MachineInfo m)
    {
        // 1900-01-01 is a sentinel meaning nothing found yet; each fallback below runs only while
        // it is still in place.
        var newestInstalledOn = new DateTime(1900, 1, 1);
        try
        {
            using var hotfix = new ManagementObjectSearcher("SELECT InstalledOn FROM Win32_QuickFixEngineering");
            foreach (ManagementObject row in hotfix.Get())
            {
                var raw = row["InstalledOn"]?.ToString();
                if (!TryParseLooseDate(raw, out var dt))
                    continue;
                // Dates in the future are skipped so that a misparsed day and month order cannot
                // win.
                if (dt > DateTime.Now)
                    continue;
                if (dt > newestInstalledOn)
                    newestInstalledOn = dt;
            }
        }
        catch
        {
            /* ignorar */
        }

        if (newestInstalledOn.Year <= 1900)
        {
            try
            {
                var hot = RunPowerShell(
                    "(Get-HotFix | Sort-Object InstalledOn -Descending | Select-Object -First 1 -ExpandProperty InstalledOn).ToString('dd-MM-yyyy')",
                    12000);
                if (TryParseLooseDate(hot, out var dt) && dt > newestInstalledOn)
                    newestInstalledOn = dt;
            }
            catch
            {
                /* ignorar */
            }
        }

        if (newestInstalledOn.Year <= 1900)
        {
            try
            {
                using var uxKey = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\WindowsUpdate\UX\Settings");
                var e = uxKey?.GetValue("LastSuccessTime")?.ToString();
                if (TryParseLooseDate(e, out var dt) && dt > newestInstalledOn)
                    newestInstalledOn = dt;
            }
            catch
            {
                /* ignorar */
            }
        }

        if (newestInstalledOn.Year <= 1900)
        {
            try
            {
                using var autoKey = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\Results\Install");
                var e = autoKey?.GetValue("LastSuccessTime")?.ToString();
                if (TryParseLooseDate(e, out var dt) && dt > newestInstalledOn)
                    newestInstalledOn = dt;
            }
            catch
            {
                /* ignorar */
            }
        }

        if (newestInstalledOn.Year > 1900)
            m.LastWindowsUpdate = newestInstalledOn.ToString("dd-MM-yyyy");
    }

    private static string RunPowerShell(string script, int timeoutMs)
    {
        using var proc = Process.Start(new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = "-NoProfile -Command \"" + script.Replace("\"", "\\\"") + "\"",
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            CreateNoWindow = true
        });
        if (proc is null)
            return string.Empty;
        // The process is killed on timeout and an empty string counts as no result.
        if (!proc.WaitForExit(timeoutMs))
        {
            try { proc.Kill(); } catch { /* ignorar */ }
            return string.Empty;
        }

        // Output is read only after the process exits, so output large enough to fill the pipe
        // could block it until the timeout.
        var stdout = proc.StandardOutput.ReadToEnd();
        if (string.IsNullOrWhiteSpace(stdout))
            stdout = proc.StandardError.ReadToEnd();
        return (stdout ?? string.Empty).Trim();
    }

    /// <summary>
    /// Maps a licensing status code to text; anything other than 0 to 6, or text that is not a
    /// number, gives "Unknown".
    /// </summary>
    private static string ActivationFromCode(string? code) =>
        int.TryParse(code, out var c)
            ? c switch
            {
                0 => "Not Activated",
                1 => "Activated",
                2 => "OOB Grace",
                3 => "OOT Grace",
                4 => "Non-genuine Grace",
                5 => "Notification",
                6 => "Extended Grace",
                _ => "Unknown"
            }
            : "Unknown";

    private static void TryFillStorageLine(MachineInfo m)
    {
        try
        {
            var sys = Environment.GetEnvironmentVariable("SystemDrive") ?? "C:";
            // Trailing backslash removed so the WQL key reads e.g. DeviceID='C:'.
            if (sys.EndsWith("\\", StringComparison.Ordinal))
                sys = sys[..^1];

            using var searcher =
                new ManagementObjectSearcher(
                    $"ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{sys}'}} WHERE AssocClass=Win32_LogicalDiskToPartition");
            foreach (ManagementObject part in searcher.Get())
            {
                var devId = part["DeviceID"]?.ToString() ?? "";
                if (string.IsNullOrWhiteSpace(devId))
                    continue;

                // Backslashes in the partition id must be doubled inside the WQL string literal.
                var escaped = devId.Replace("\\", "\\\\");
                using var drives = new ManagementObjectSearcher(
                    $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{escaped}'}} WHERE AssocClass=Win32_DiskDriveToDiskPartition");
                foreach (ManagementObject disk in drives.Get())
                {
                    var model = disk["Model"]?.ToString() ?? "Unknown";
                    var sizeGb = disk["Size"] is null
                        ? ""
                        : Math.Round(Convert.ToDouble(disk["Size"], CultureInfo.InvariantCulture) / 1073741824.0)
                            .ToString(CultureInfo.InvariantCulture);
                    // The SSD or HDD label is guessed from the model name only.
                    var type = model.Contains("SSD", StringComparison.OrdinalIgnoreCase) ||
                               model.Contains("NVME", StringComparison.OrdinalIgnoreCase)
                        ? "SSD"
                        : "HDD";
                    m.StorageLine = string.IsNullOrWhiteSpace(sizeGb)
                        ? model
                        : $"{model} ({sizeGb} GB, {type})";
                    // The first drive found behind the system drive wins, so the fallback below is
                    // skipped.
                    return;
                }
            }
        }
        catch
        {
            /* ignorar */
        }

        // Fallback that runs when the system drive could not be traced to a drive: it reports the
        // first physical drive, which may not be the system drive.
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT Model, Size FROM Win32_DiskDrive");
            foreach (ManagementObject disk in searcher.Get())
            {
                var model = disk["Model"]?.ToString() ?? "Unknown";
                var sizeGb = disk["Size"] is null
                    ? ""
                    : Math.Round(Convert.ToDouble(disk["Size"], CultureInfo.InvariantCulture) / 1073741824.0)
                        .ToString(CultureInfo.InvariantCulture);
                var type = model.Contains("SSD", StringComparison.OrdinalIgnoreCase) ||
                           model.Contains("NVME", StringComparison.OrdinalIgnoreCase)
                    ? "SSD"
                    : "HDD";
                m.StorageLine = string.IsNullOrWhiteSpace(sizeGb) ? model : $"{model} ({sizeGb} GB, {type})";
                break;
            }
        }
        catch
        {
            /* ignorar */
        }
    }

    /// <summary>
    /// Exact formats are tried first, day-first before US order, then current culture, then
    /// invariant; so "03-04-2024" means 3 April.
    /// </summary>
    private static bool TryParseLooseDate(string? s, out DateTime dt)
    {
        dt = default;
        if (string.IsNullOrWhiteSpace(s))
            return false;
        s = s.Trim();
        string[] formats =
        {
            "dd.MM.yyyy", "d.M.yyyy", "dd-MM-yyyy", "d-M-yyyy", "MM/dd/yyyy", "M/d/yyyy", "yyyy-MM-dd",
            "yyyy/M/d", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssK", "dd.MM.yyyy HH:mm:ss", "dd-MM-yyyy HH:mm:ss"
        };
        if (DateTime.TryParseExact(s, formats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
            return true;
        if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
            return true;
        return DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out dt);
    }

    private static DateTime? ParseWmiDate(string? wmi)
    {
        // WMI dates look like yyyyMMddHHmmss.ffffff+zzz; only the first 14 characters are read and
        // the offset is ignored.
        if (string.IsNullOrWhiteSpace(wmi) || wmi.Length < 14)
            return null;
        try
        {
            var y = int.Parse(wmi[..4]);
            var mo = int.Parse(wmi.Substring(4, 2));
            var d = int.Parse(wmi.Substring(6, 2));
            var h = int.Parse(wmi.Substring(8, 2));
            var mi = int.Parse(wmi.Substring(10, 2));
            var s = int.Parse(wmi.Substring(12, 2));
            return new DateTime(y, mo, d, h, mi, s);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Codes 6 to 9 all mean charging; 10 and any other unknown code give "Unknown", while text
    /// that is not a number gives "Not Available".
    /// </summary>
    private static string BatteryStateFromCode(string? code) =>
        int.TryParse(code, out var c)
            ? c switch
            {
                1 => "Discharging",
                2 => "AC (not charging)",
                3 => "Fully charged",
                4 => "Low",
                5 => "Critical",
                6 or 7 or 8 or 9 => "Charging",
                11 => "Partially charged",
                _ => "Unknown"
            }
            : "Not Available";
}
