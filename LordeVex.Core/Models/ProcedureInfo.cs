namespace LordeVex.Core.Models;

/// <summary>
/// A scanned stored procedure, SQL or CLR, and the complexity of its definition.
/// </summary>
public class ProcedureInfo
{
    public string SchemaName { get; set; } = string.Empty;
    public string ProcedureName { get; set; } = string.Empty;
    public bool IsEncrypted { get; set; }
    public ComplexityResult? Complexity { get; set; }
}
