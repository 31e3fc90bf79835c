using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

/// <summary>
/// Rule that detects temporary table usage: CREATE TABLE #, CREATE TABLE ##, or SELECT INTO #.
/// Scores 5 points per match (combined sum across all three patterns).
/// </summary>
public class TempTableRule : IComplexityRule
{
    public string RuleName => "Temp Table Usage";

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition))
        {
            return 0;
        }

        // The "#" pattern also matches the start of "##", so a global temp table counts under both
        // patterns. For example, CREATE TABLE ##t adds 10.
        var createTableHashCount = Regex.Matches(definition, @"CREATE\s+TABLE\s+#",
            RegexOptions.IgnoreCase).Count;
        var createTableDoubleHashCount = Regex.Matches(definition, @"CREATE\s+TABLE\s+##",
            RegexOptions.IgnoreCase).Count;
        // Singleline lets ".+" span lines. Because it is greedy, one match can stretch from the
        // first SELECT to the last "INTO #".
        var selectIntoHashCount = Regex.Matches(definition, @"SELECT\s+.+\s+INTO\s+#",
            RegexOptions.IgnoreCase | RegexOptions.Singleline).Count;

        // Sum across all three patterns, not distinct dedup
        return (createTableHashCount + createTableDoubleHashCount + selectIntoHashCount) * 5;
    }
}
