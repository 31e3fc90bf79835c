/*
 * Per-grade object counts and percentages; all are stored independently, so nothing keeps the
 * percentages consistent with the counts or total.
 */
namespace LordeVex.Core.Models;

public class ComplexityStatistics
{
    public int TotalObjects { get; set; }
    public int LowComplexityCount { get; set; }
    public int MediumComplexityCount { get; set; }
    public int HighComplexityCount { get; set; }
    public double LowComplexityPercentage { get; set; }
    public double MediumComplexityPercentage { get; set; }
    public double HighComplexityPercentage { get; set; }
}
