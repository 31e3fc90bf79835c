/*
 * One parameter; its type, length, precision and scale have the same shape as
 * SnowflakeTypeMapper.MapDataType's arguments.
 */
namespace LordeVex.Core.Models;

public class ParameterInfo
{
    public string ParameterName { get; set; } = string.Empty;
    public string DataType { get; set; } = string.Empty;
    public int? MaxLength { get; set; }
    public int? Precision { get; set; }
    public int? Scale { get; set; }
    public bool IsOutput { get; set; }
    public bool HasDefaultValue { get; set; }
    public int? ParameterId { get; set; }
}
