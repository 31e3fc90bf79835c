using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

/// <summary>
/// Rule that detects XML or FOR XML functional usage.
/// Scores 6.7 points per match (truncated to int).
/// Matches: FOR XML (with optional intervening whitespace) and standalone XML word.
/// </summary>
public class XmlUsageRule : IComplexityRule
{
    public string RuleName => "XML Processing";

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition))
        {
            return 0;
        }

        var forXmlCount = Regex.Matches(definition, @"\bFOR\s+XML\b",
            RegexOptions.IgnoreCase).Count;

        // Standalone XML word, excluding the XML within "FOR XML"
        // Use negative lookbehind to avoid double-counting FOR XML matches
        var xmlWordCount = Regex.Matches(definition, @"(?<!FOR\s)\bXML\b",
            RegexOptions.IgnoreCase).Count;

        // Three matches give 20.1, which is truncated to 20. The lookbehind skips only an XML
        // preceded by FOR and exactly one whitespace character.
        var total = forXmlCount + xmlWordCount;

        // 6.7 points per match, truncated to int
        return (int)(total * 6.7);
    }
}
