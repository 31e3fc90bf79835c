namespace LordeVex.Core.Models;

/// <summary>
/// Where and when a scan ran, and which tool ran it.
/// </summary>
public class ScanContext
{
    public string ServerName { get; set; } = string.Empty;
    public string DatabaseName { get; set; } = string.Empty;
    public string SqlServerVersion { get; set; } = string.Empty;
    public string Edition { get; set; } = string.Empty;
    public string CollationName { get; set; } = string.Empty;
    public DateTime ScannedAtUtc { get; set; }
    public string GeneratedBy { get; set; } = string.Empty;
}
