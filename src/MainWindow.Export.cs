/*
 * Turns the collected system and licensing snapshot into files in several formats: Markdown, CSV,
 * HTML, PDF, XLSX, a plain-text console log, and a zip bundle holding text, JSON and PDF. Every
 * exporter except the console log takes the same path. It confirms a sensitive export when asked
 * to include one, then asks for a save path and returns silently if none is picked. It builds its
 * content from BuildExportPairs and BuildExportFootnotes, writes the file, and reports success or
 * the caught exception in a message box. Whether keys and the MAC address are masked is decided
 * only by the includeSensitive flag passed down into those builders. The file also holds combo box
 * theming helpers and a version label formatter.
 */
using System.IO.Compression;
using System.Management;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.Win32;
using ClosedXML.Excel;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using WinSightCs.Models;
using Window = System.Windows.Window;
using WpfColor = System.Windows.Media.Color;
using WpfBrushes = System.Windows.Media.Brushes;
using TextBox = System.Windows.Controls.TextBox;

namespace WinSightCs;

public partial class MainWindow : Window
{
    /// <summary>
    /// Groups the flat rows into titled sections by matching each label against fixed key sets
    /// (case-insensitive). A label must match a string in BuildExportPairs exactly to land in its
    /// section. A label that matches none of the sets falls through to "Additional Details".
    /// </summary>
    private string BuildHumanReadableMarkdownExport(bool includeSensitive)
    {
        var rows = BuildExportPairs(includeSensitive);

        // Human-first grouped layout
        var productKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Product Name", "Product ID", "Installed Key", "OEM Key (BIOS)", "Build Version", "Activation"
        };
        var windowsKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Current User", "Computer Name", "Edition ID", "Install Date", "License Channel", "Windows Directory", "System Root", "OS Architecture"
        };
        var systemKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "CPU", "Total RAM", "Disk Space (C:)", "Graphics", "Motherboard", "Battery", "IP Address", "MAC Address", "Last Windows Update"
        };

        // These Where queries are lazy and only run when AppendMarkdownSection enumerates them.
        // Rows inside a section therefore keep the order of BuildExportPairs, not the order of the
        // key sets.
        var productRows = rows.Where(r => productKeys.Contains(r.Key));
        var windowsRows = rows.Where(r => windowsKeys.Contains(r.Key));
        var systemRows = rows.Where(r => systemKeys.Contains(r.Key));
        // Catch-all for labels in none of the three sets. With the labels BuildExportPairs
        // currently yields, every row matches a set, so this section gets only its heading and
        // table header.
        var otherRows = rows.Where(r => !productKeys.Contains(r.Key) && !windowsKeys.Contains(r.Key) && !systemKeys.Contains(r.Key));

        var sb = new StringBuilder();
        sb.AppendLine("# WinSight Report");
        sb.AppendLine();
        sb.AppendLine("> Human-readable system and licensing snapshot.");
        sb.AppendLine();

        // Writes one two-column Markdown table per section. Both key and value go through
        // MarkdownInline before being placed between the pipe separators.
        static void AppendMarkdownSection(StringBuilder target, string title, IEnumerable<(string Key, string Value)> items)
        {
            target.AppendLine($"## {title}");
            target.AppendLine();
            target.AppendLine("| Key | Value |");
            target.AppendLine("|---|---|");
            foreach (var (k, v) in items)
            {
                // A null value is written as "Unknown", so no cell is ever left blank.
                target.AppendLine($"| {MarkdownInline(k)} | {MarkdownInline(v ?? "Unknown")} |");
            }
            target.AppendLine();
        }

        AppendMarkdownSection(sb, "Product & Activation", productRows);
        AppendMarkdownSection(sb, "Windows", windowsRows);
        AppendMarkdownSection(sb, "Hardware & Network", systemRows);
        AppendMarkdownSection(sb, "Additional Details", otherRows);

        sb.AppendLine("---");
        sb.AppendLine();
        sb.AppendLine("## Report Metadata");
        sb.AppendLine();
        // Metadata goes under a horizontal rule as a bullet list with bold keys, not as a table.
        // Only the value passes through MarkdownInline.
        foreach (var f in BuildExportFootnotes(includeSensitive))
        {
            sb.AppendLine($"- **{f.Key}:** {MarkdownInline(f.Value)}");
        }

        // The trailing warning appears only in unmasked exports, matching the masking choice made
        // in BuildExportPairs.
        if (includeSensitive)
        {
            sb.AppendLine();
            sb.AppendLine("> ⚠ This export includes unmasked keys and network identifiers.");
        }

        return sb.ToString();
    }

    private void SaveMarkdown(bool includeSensitive)
    {
        try
        {
            // Confirmation comes before the file dialog, so declining skips the dialog entirely
            // and writes nothing.
            if (!ConfirmSensitiveExportIfNeeded(includeSensitive))
            {
                return;
            }

            string? path = PickSavePath("Winsight-Info.md", "Markdown file (*.md)|*.md|All files (*.*)|*.*");
            // A null or blank path means the dialog was cancelled. The method returns with no
            // message.
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            string markdown = BuildHumanReadableMarkdownExport(includeSensitive);
            // Encoding.UTF8 carries a byte-order mark, which File.WriteAllText writes at the start
            // of the file.
            File.WriteAllText(path, markdown, Encoding.UTF8);
            System.Windows.MessageBox.Show("Saved to: " + path);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Save Markdown failed");
        }
    }

    private void SaveCsv(bool includeSensitive)
    {
        try
        {
            if (!ConfirmSensitiveExportIfNeeded(includeSensitive))
            {
                return;
            }

            string? path = PickSavePath("Winsight-Info.csv", "CSV file (*.csv)|*.csv|All files (*.*)|*.*");
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            // The CSV has two blocks separated by an empty line: data rows under "Key,Value", then
            // metadata under "Meta,Value". Each field goes through CsvEsc.
            var sb = new StringBuilder();
            sb.AppendLine("Key,Value");
            foreach (var (k, v) in BuildExportPairs(includeSensitive))
            {
                sb.AppendLine($"{CsvEsc(k)},{CsvEsc(v ?? "Unknown")}");
            }
            sb.AppendLine();
            sb.AppendLine("Meta,Value");
            foreach (var (k, v) in BuildExportFootnotes(includeSensitive))
            {
                sb.AppendLine($"{CsvEsc(k)},{CsvEsc(v)}");
            }

            // new UTF8Encoding(true) explicitly emits the byte-order mark. Spreadsheet programs
            // use it to read non-ASCII text as UTF-8.
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(true));
            System.Windows.MessageBox.Show("Saved to: " + path);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Save CSV failed");
        }
    }

    private void SaveHtml(bool includeSensitive)
    {
        // Local helper that HTML-encodes a value and maps null to "Unknown". Every key and value
        // in the table and footer passes through it before being inserted into markup.
        string htmlEsc(string? value) => WebUtility.HtmlEncode(value ?? "Unknown");
        try
        {
            if (!ConfirmSensitiveExportIfNeeded(includeSensitive))
            {
                return;
            }

            string? path = PickSavePath("Winsight-Info.html", "HTML file (*.html)|*.html|All files (*.*)|*.*");
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            var sb = new StringBuilder();
            foreach (var (k, v) in BuildExportPairs(includeSensitive))
            {
                sb.AppendLine($"<tr><th>{htmlEsc(k)}</th><td>{htmlEsc(v ?? "Unknown")}</td></tr>");
            }

            var footer = new StringBuilder();
            foreach (var (k, v) in BuildExportFootnotes(includeSensitive))
            {
                footer.AppendLine($"<div><strong>{htmlEsc(k)}:</strong> {htmlEsc(v)}</div>");
            }

            // This is a verbatim interpolated string, so CSS braces are doubled ({{ }}) to stay
            // literal. Only {sb} and {footer} are holes, filled with the row and footer markup.
            // Attribute values use single quotes so no quote escaping is needed inside the @""
            // literal.
            string html = $@"<!doctype html>
<html>
<head>
<meta charset='utf-8'>
<title>WinSight Report</title>
<style>
body{{font-family:Segoe UI,Arial,sans-serif;background:#f6f8fb;color:#111;padding:24px;}}
.card{{max-width:980px;margin:auto;background:#fff;border:1px solid #dbe3ef;border-radius:14px;padding:18px;}}
h1{{margin-top:0;}}
table{{width:100%;border-collapse:collapse;}}
th,td{{padding:9px 10px;border-bottom:1px solid #edf1f7;text-align:left;vertical-align:top;}}
th{{width:280px;color:#334155;background:#f8fafc;}}
.footer{{margin-top:16px;padding-top:12px;border-top:1px dashed #cbd5e1;color:#64748b;font-size:12px;line-height:1.6;}}
</style>
</head>
<body>
<div class='card'>
<h1>WinSight Report</h1>
<table>
{sb}
</table>
<div class='footer'>
{footer}
</div>
</div>
</body>
</html>";

            File.WriteAllText(path, html, Encoding.UTF8);
            System.Windows.MessageBox.Show("Saved to: " + path);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Save HTML failed");
        }
    }

    /// <summary>
    /// Cell style helpers are passed as method groups to Element(...). Only the header cell draws a
    /// full border; body cells draw just a bottom rule.
    /// </summary>
    private static QuestPDF.Infrastructure.IContainer PdfHeaderCell(QuestPDF.Infrastructure.IContainer container) =>
        container.Border(1).BorderColor("#CBD5E1").Background("#EEF2FF").PaddingVertical(6).PaddingHorizontal(8);

    private static QuestPDF.Infrastructure.IContainer PdfBodyCell(QuestPDF.Infrastructure.IContainer container) =>
        container.BorderBottom(1).BorderColor("#E2E8F0").PaddingVertical(6).PaddingHorizontal(8);

    private static QuestPDF.Infrastructure.IContainer PdfMetaKeyCell(QuestPDF.Infrastructure.IContainer container) =>
        container.Background("#F8FAFC").Border(1).BorderColor("#E2E8F0").PaddingVertical(6).PaddingHorizontal(8);

    private static QuestPDF.Infrastructure.IContainer PdfMetaValueCell(QuestPDF.Infrastructure.IContainer container) =>
        container.Border(1).BorderColor("#E2E8F0").PaddingVertical(6).PaddingHorizontal(8);

    /// <summary>
    /// Builds the PDF with QuestPDF's fluent API and writes it straight to path. It is shared by
    /// SavePdf and SaveSupportBundle. Any exception from layout or writing propagates to the
    /// caller's catch.
    /// </summary>
    private void WritePdfReport(string path, bool includeSensitive)
    {
        var rows = BuildExportPairs(includeSensitive);
        var footnotes = BuildExportFootnotes(includeSensitive);

        // QuestPDF requires a license type to be set before a document is generated. This
        // assignment writes a global library setting on every call.
        QuestPDF.Settings.License = QuestPDF.Infrastructure.LicenseType.Community;
        Document.Create(container =>
        {
            container.Page(page =>
            {
                page.Size(PageSizes.A4);
                page.Margin(28);
                page.DefaultTextStyle(x => x.FontSize(10.5f));

                page.Header().Column(header =>
                {
                    header.Item().Text("WinSight Report").FontSize(22).SemiBold();
                    header.Item().Text("Windows diagnostics and licensing report").FontSize(10).FontColor(Colors.Grey.Darken1);
                });

                // All rows and metadata go into one content column on a single page definition.
                // QuestPDF flows that content onto further A4 pages when it runs long.
                page.Content().PaddingTop(10).Column(col =>
                {
                    col.Item().Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            // Relative widths 2 and 5 give the key column 2/7 of the usable width
                            // and the value column 5/7. The metadata table reuses the same split
                            // so both tables line up.
                            columns.RelativeColumn(2);
                            columns.RelativeColumn(5);
                        });

                        table.Header(header =>
                        {
                            header.Cell().Element(PdfHeaderCell).Text("Key").SemiBold();
                            header.Cell().Element(PdfHeaderCell).Text("Value").SemiBold();
                        });

                        foreach (var r in rows)
                        {
                            table.Cell().Element(PdfBodyCell).Text(r.Key);
                            // Null values print as "Unknown", matching the other exporters.
                            table.Cell().Element(PdfBodyCell).Text(r.Value ?? "Unknown");
                        }
                    });

                    col.Item().PaddingTop(14).Text("Report Metadata").SemiBold().FontSize(12);
                    col.Item().Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.RelativeColumn(2);
                            columns.RelativeColumn(5);
                        });

                        foreach (var meta in footnotes)
                        {
                            table.Cell().Element(PdfMetaKeyCell).Text(meta.Key).SemiBold();
                            table.Cell().Element(PdfMetaValueCell).Text(meta.Value);
                        }
                    });
                });

                // A page footer is drawn on each page. The timestamp is taken in local time when
                // the layout runs.
                page.Footer().AlignRight().Text(txt =>
                {
                    txt.Span("Generated ").FontColor(Colors.Grey.Darken1);
                    txt.Span(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).FontColor(Colors.Grey.Darken1);
                });
            });
        }).GeneratePdf(path);
    }

    private void SavePdf(bool includeSensitive)
    {
        try
        {
            if (!ConfirmSensitiveExportIfNeeded(includeSensitive))
            {
                return;
            }

            var path = PickSavePath("Winsight-Info.pdf", "PDF file (*.pdf)|*.pdf|All files (*.*)|*.*");
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            WritePdfReport(path, includeSensitive);
            System.Windows.MessageBox.Show("Saved to: " + path);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Save PDF failed");
        }
    }

    /// <summary>
    /// Writes one worksheet named "WinSight". The Key/Value header is in bold on row 1, data rows
    /// follow, then a gap row, a bold "Report Metadata" label, and the metadata rows.
    /// </summary>
    private void SaveXlsx(bool includeSensitive)
    {
        try
        {
            if (!ConfirmSensitiveExportIfNeeded(includeSensitive))
            {
                return;
            }

            var path = PickSavePath("Winsight-Info.xlsx", "Excel workbook (*.xlsx)|*.xlsx|All files (*.*)|*.*");
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            var rows = BuildExportPairs(includeSensitive);
            var footnotes = BuildExportFootnotes(includeSensitive);

            // The using declaration disposes the workbook when the try block ends, after SaveAs
            // has run.
            using var wb = new XLWorkbook();
            var ws = wb.Worksheets.Add("WinSight");

            ws.Cell(1, 1).Value = "Key";
            ws.Cell(1, 2).Value = "Value";
            ws.Range(1, 1, 1, 2).Style.Font.Bold = true;

            int row = 2;
            foreach (var (key, value) in rows)
            {
                ws.Cell(row, 1).Value = key;
                ws.Cell(row, 2).Value = value ?? "Unknown";
                row++;
            }

            // Worked example with the 23 rows from BuildExportPairs: data fills rows 2–24 and the
            // loop leaves row at 25. This increment leaves row 25 empty, the label goes on row 26,
            // and metadata starts on row 27.
            row++;
            ws.Cell(row, 1).Value = "Report Metadata";
            ws.Cell(row, 1).Style.Font.Bold = true;
            row++;
            foreach (var (key, value) in footnotes)
            {
                ws.Cell(row, 1).Value = key;
                ws.Cell(row, 2).Value = value;
                row++;
            }

            // Auto-fit runs after every cell is filled, so column widths also cover the metadata
            // values.
            ws.Columns().AdjustToContents();
            wb.SaveAs(path);
            System.Windows.MessageBox.Show("Saved to: " + path);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Save XLSX failed");
        }
    }

    /// <summary>
    /// Saves the console text as UTF-8. There is no sensitive-data confirmation here, and a null
    /// _console produces an empty file rather than an error.
    /// </summary>
    private void SaveConsoleLog()
    {
        try
        {
            var path = PickSavePath("Winsight-Console.txt", "Text file (*.txt)|*.txt|All files (*.*)|*.*");
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            File.WriteAllText(path, _console?.Text ?? string.Empty, Encoding.UTF8);
            System.Windows.MessageBox.Show("Saved to: " + path);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Save console log failed");
        }
    }

    /// <summary>
    /// Writes the text, JSON and PDF reports into a fresh temporary folder, zips that folder to the
    /// chosen path, then removes the folder.
    /// </summary>
    private void SaveSupportBundle(bool includeSensitive)
    {
        try
        {
            if (!ConfirmSensitiveExportIfNeeded(includeSensitive))
            {
                return;
            }

            var zipPath = PickSavePath("Winsight-SupportBundle.zip", "Zip archive (*.zip)|*.zip|All files (*.*)|*.*");
            if (string.IsNullOrWhiteSpace(zipPath))
            {
                return;
            }

            // The "N" format gives 32 hex digits without hyphens. Each bundle therefore gets its
            // own folder name under the temp path, and concurrent runs do not collide.
            var tempDir = Path.Combine(Path.GetTempPath(), "WinSightBundle_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            try
            {
                File.WriteAllText(Path.Combine(tempDir, "Winsight-Info.txt"), BuildKeyValueLines(includeSensitive).ToString(), Encoding.UTF8);
                var jsonPath = Path.Combine(tempDir, "Winsight-Info.json");
                var jsonOptions = new JsonSerializerOptions { WriteIndented = true };
                // Serializing as object makes System.Text.Json use the runtime type of the
                // returned value. Its actual properties are written instead of an empty object.
                var jsonText = JsonSerializer.Serialize<object>(BuildJsonExportObject(includeSensitive), jsonOptions);
                File.WriteAllText(jsonPath, jsonText, Encoding.UTF8);
                var pdfPath = Path.Combine(tempDir, "Winsight-Info.pdf");
                WritePdfReport(pdfPath, includeSensitive);

                // ZipFile.CreateFromDirectory throws when the destination file already exists, so
                // any existing file at the chosen path is removed first.
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                // With includeBaseDirectory false, the three files sit at the root of the archive
                // instead of inside the random temp folder name.
                ZipFile.CreateFromDirectory(tempDir, zipPath, CompressionLevel.Optimal, includeBaseDirectory: false);
            }
            finally
            {
                try
                {
                    if (Directory.Exists(tempDir))
                    {
                        Directory.Delete(tempDir, recursive: true);
                    }
                }
                catch
                {
                    // ignore cleanup failures
                }
            }

            // Reached only when all writes and the zip completed without throwing.
            System.Windows.MessageBox.Show("Support bundle saved to: " + zipPath);
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Save support bundle failed");
        }
    }

    /// <summary>
    /// This is the single source of the 23 labelled rows every exporter writes, in fixed order.
    /// Masking of the installed key, OEM key and MAC is left to the three Get*ForExport helpers.
    /// Other fields read _info at call time and fall back to "Unknown" when _info or the field is
    /// null.
    /// </summary>
    private List<(string Key, string Value)> BuildExportPairs(bool includeSensitive)
    {
        var key = GetInstalledKeyForExport(includeSensitive);
        var oem = GetOemKeyForExport(includeSensitive);
        var mac = GetMacForExport(includeSensitive);

        return new List<(string Key, string Value)>
        {
            ("Product Name", _info?.ProductName ?? "Unknown"),
            ("Product ID", _info?.ProductId ?? "Unknown"),
            ("Installed Key", key),
            ("OEM Key (BIOS)", oem),
            ("Build Version", _info?.OsBuild ?? "Unknown"),
            ("Activation", ActivationLine()),
            ("Current User", _info?.UserName ?? "Unknown"),
            ("Computer Name", _info?.ComputerName ?? "Unknown"),
            ("Edition ID", _info?.EditionId ?? "Unknown"),
            ("Install Date", _info?.InstallDate ?? "Unknown"),
            ("License Channel", _info?.LicenseChannel ?? "Unknown"),
            ("Windows Directory", _info?.WindowsDir ?? "Unknown"),
            ("System Root", _info?.SystemRoot ?? "Unknown"),
            ("OS Architecture", _info?.OsArch ?? "Unknown"),
            ("CPU", CpuSummary()),
            ("Total RAM", RamSummary()),
            ("Disk Space (C:)", DiskCSummary()),
            ("Graphics", _info?.PrimaryGpu ?? "Unknown"),
            ("Motherboard", _info?.Motherboard ?? "Unknown"),
            ("Battery", (_info?.BatteryPercentage ?? "Unknown") + "% - " + (_info?.BatteryState ?? "Unknown")),
            ("IP Address", _info?.IpAddress ?? "Unknown"),
            ("MAC Address", mac),
            ("Last Windows Update", _info?.LastWindowsUpdate ?? "Unknown"),
        };
    }

    /// <summary>
    /// Plain "key: value" lines under a title and underline, then a "---" separator before the
    /// metadata. This is the text file inside the support bundle.
    /// </summary>
    private StringBuilder BuildKeyValueLines(bool includeSensitive)
    {
        var sb = new StringBuilder();
        sb.AppendLine("WinSight Report");
        sb.AppendLine("========================");
        foreach (var (key, value) in BuildExportPairs(includeSensitive))
        {
            sb.AppendLine($"{key}: {value}");
        }

        sb.AppendLine();
        sb.AppendLine("---");
        foreach (var (key, value) in BuildExportFootnotes(includeSensitive))
        {
            sb.AppendLine($"{key}: {value}");
        }

        return sb;
    }

    /// <summary>
    /// Applies the given brushes to a combo box and reapplies them on Loaded and SelectionChanged,
    /// when its template parts exist or the displayed content changes. Calling this twice for the
    /// same combo adds a second set of handlers rather than replacing the first.
    /// </summary>
    private void EnsureComboSelectionReadability(System.Windows.Controls.ComboBox combo,
        System.Windows.Media.Brush textBrush,
        System.Windows.Media.Brush backgroundBrush,
        System.Windows.Media.Brush borderBrush)
    {
        void ApplyTheme()
        {
            combo.Foreground = textBrush;
            combo.Background = backgroundBrush;
            combo.BorderBrush = borderBrush;

            // Before the template is applied there are no template parts to reach. Only the
            // control-level brushes are set in that case.
            var template = combo.Template;
            if (template == null)
            {
                return;
            }

            // Sets an inherited foreground on the first ContentPresenter found depth-first. Text
            // rendered inside it picks up textBrush.
            var contentPresenter = FindVisualChild<System.Windows.Controls.ContentPresenter>(combo);
            if (contentPresenter != null)
            {
                TextElement.SetForeground(contentPresenter, textBrush);
            }

            // FindName returns null when the template has no part with this name. The editable
            // text box is restyled only when one exists.
            if (combo.Template.FindName("PART_EditableTextBox", combo) is System.Windows.Controls.TextBox editable)
            {
                editable.Foreground = textBrush;
                editable.Background = WpfBrushes.Transparent;
                editable.BorderThickness = new Thickness(0);
            }
        }

        combo.Loaded += (_, _) => ApplyTheme();
        combo.SelectionChanged += (_, _) => ApplyTheme();
        // Opening the drop-down resets only the control's Foreground; the full ApplyTheme is not
        // rerun.
        combo.DropDownOpened += (_, _) =>
        {
            combo.Foreground = textBrush;
        };
    }

    /// <summary>
    /// Depth-first, pre-order search of the visual tree. Each child is tested before its own
    /// children, and the first match found wins. Returns null for a null parent or when no
    /// descendant is of type T.
    /// </summary>
    private static T? FindVisualChild<T>(System.Windows.DependencyObject? parent) where T : System.Windows.DependencyObject
    {
        if (parent == null)
        {
            return null;
        }

        int childrenCount = System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent);
        for (int i = 0; i < childrenCount; i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
            if (child is T typed)
            {
                return typed;
            }

            var nested = FindVisualChild<T>(child);
            if (nested != null)
            {
                return nested;
            }
        }

        return null;
    }

    private string AppVersionLabel()
    {
        var v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        return v is null ? "1.0.0" : $"{v.Major}.{v.Minor}.{v.Build}";
    }

}
