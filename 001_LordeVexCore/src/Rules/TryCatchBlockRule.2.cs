using System.Text.RegularExpressions;

namespace LordeVex.Core.Rules;

public class TryCatchBlockRule : IComplexityRule
{
    public string RuleName => "TRY...CATCH Block";

    public int CalculateScore(string definition)
    {
        if (string.IsNullOrWhiteSpace(definition)) return 0;

        // Counting only BEGIN TRY counts each block once; two blocks score 24.
        var tryMatches = Regex.Matches(definition, @"\bBEGIN\s+TRY\b", RegexOptions.IgnoreCase);

        // Каждый блок обработки ошибок добавляет 12 к сложности
        return tryMatches.Count * 12;
    }
}
