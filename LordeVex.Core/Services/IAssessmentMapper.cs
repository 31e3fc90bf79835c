using LordeVex.Core.Models;
using LordeVex.Core.Models.Assessment;

namespace LordeVex.Core.Services;

/// <summary>
/// Builds the assessment of a scanned database.
/// </summary>
public interface IAssessmentMapper
{
    AssessmentResult Map(DatabaseInfo db, ScanContext context);
}
