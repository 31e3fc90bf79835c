namespace LordeVex.Core.Models;

/// <summary>
/// A scanned user-defined function, SQL or CLR, and the complexity of its definition.
/// </summary>
public class FunctionInfo
{
    public string SchemaName { get; set; } = string.Empty;
    public string FunctionName { get; set; } = string.Empty;
    public bool IsEncrypted { get; set; }
    public ComplexityResult? Complexity { get; set; }
}
