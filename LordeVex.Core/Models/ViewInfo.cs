namespace LordeVex.Core.Models;

/// <summary>
/// A scanned view and the complexity of its definition.
/// </summary>
public class ViewInfo
{
    public string SchemaName { get; set; } = string.Empty;
    public string ViewName { get; set; } = string.Empty;
    public bool IsEncrypted { get; set; }
    public ComplexityResult? Complexity { get; set; }
}
