using LordeVex.Core;

namespace LordeVex.Core.Reporting;

/// <summary>
/// Centralized constants for report generation.
/// </summary>
public static class ReportConstants
{
    // Forwarded from LordeVexWebsite for convenience
    public static string AssessmentReviewUrl => LordeVexWebsite.AssessmentReviewUrl;
    /// <summary>
    /// These are expression-bodied properties, so each read returns the current LordeVexWebsite
    /// value rather than a copy taken at startup.
    /// </summary>
    public static string ReportBugUrl => LordeVexWebsite.ReportBugUrl;
    public static string RequestFeatureUrl => LordeVexWebsite.RequestFeatureUrl;
}
