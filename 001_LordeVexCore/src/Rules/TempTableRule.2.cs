using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

public class TempTableRule : IComplexityRule
{
    public string RuleName => "Temp Table Usage";

    public int CalculateScore(string definition)
    {
        // Empty or whitespace-only definitions score zero.
        if (string.IsNullOrWhiteSpace(definition)) return 0;

        var score = 0;

        // Счетчик "#temp" и "##global_temp"
        var localTemps = Regex.Matches(definition, @"#\w+", RegexOptions.IgnoreCase);
        // Every match adds 5, so three local references add 15.
        score += localTemps.Count * 5;

        var globalTemps = Regex.Matches(definition, @"##\w+", RegexOptions.IgnoreCase);
        score += globalTemps.Count * 8;

        return score;
    }
}
