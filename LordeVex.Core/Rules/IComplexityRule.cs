/*
 * A named rule that turns a definition's text into an integer score.
 */
namespace LordeVex.Core.Rules;

public interface IComplexityRule
{
    string RuleName { get; }
    int CalculateScore(string definition);
}
