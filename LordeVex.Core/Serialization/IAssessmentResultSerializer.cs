using LordeVex.Core.Models.Assessment;

namespace LordeVex.Core.Serialization;

/// <summary>
/// Saves an assessment to a file and reads it back.
/// </summary>
public interface IAssessmentResultSerializer
{
    Task SaveAsync(AssessmentResult result, string filePath, CancellationToken cancellationToken = default);
    Task<AssessmentResult> LoadAsync(string filePath, CancellationToken cancellationToken = default);
}
