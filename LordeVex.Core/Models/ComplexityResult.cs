/*
 * One object's total score, its grade, and each rule's points by name.
 */
namespace LordeVex.Core.Models;

public class ComplexityResult
{
    public int TotalScore { get; set; }
    public ComplexityLevel Level { get; set; }
    public Dictionary<string, int> RuleScores { get; set; } = new();
}
