/*
 * Three grades ordered Low, Medium, High, with values 0, 1, 2.
 */
namespace LordeVex.Core.Models;

public enum ComplexityLevel
{
    Low,
    Medium,
    High
}
