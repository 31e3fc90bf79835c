/*
 * Writes an AssessmentResult to a file as JSON and reads it back. Both methods share one static
 * options instance, so files written by SaveAsync parse with LoadAsync.
 */
using LordeVex.Core.Models.Assessment;
using LordeVex.Core.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace LordeVex.Infrastructure.FileSystem;

/// <summary>
/// Serializes and deserializes <see cref="AssessmentResult"/> as indented camelCase JSON.
/// </summary>
public class AssessmentResultJsonSerializer : IAssessmentResultSerializer
{
    /// <summary>
    /// Enums are written as camelCase strings, but integer values are also accepted on read; null
    /// properties are written rather than omitted.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.Never,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true) }
    };

    public async Task SaveAsync(AssessmentResult result, string filePath, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(result);
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        var directory = Path.GetDirectoryName(filePath);
        // A bare file name has no directory part, so it goes to the current directory and nothing
        // is created.
        if (!string.IsNullOrEmpty(directory))
            Directory.CreateDirectory(directory);

        // File.Create truncates an existing file, so each save replaces any earlier content.
        await using var stream = File.Create(filePath);
        await JsonSerializer.SerializeAsync(stream, result, Options, cancellationToken);
    }

    public async Task<AssessmentResult> LoadAsync(string filePath, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(filePath);

        await using var stream = File.OpenRead(filePath);
        var result = await JsonSerializer.DeserializeAsync<AssessmentResult>(stream, Options, cancellationToken);

        // A file holding the JSON literal null deserializes to null and is reported here instead
        // of being returned.
        if (result is null)
            throw new InvalidOperationException($"Failed to deserialize AssessmentResult from '{filePath}'.");

        return result;
    }
}
