/*
 * Builds the website's page addresses by joining each page's segment onto a base address chosen by
 * a build-time constant.
 */
namespace LordeVex.Core;

/// <summary>
/// Canonical website URLs for LordeVex.
/// </summary>
public static class LordeVexWebsite
{
    public const string ProductionBaseUrl = "https://migration-tool.example";
    public const string StagingBaseUrl = "https://staging.migration-tool.example";

    /// <summary>
    /// Selects the staging site instead of production when true.
    /// </summary>
    public const bool IsStagingBuild = false;

    /// <summary>
    /// IsStagingBuild is a constant, so the staging or production choice is fixed at compile time
    /// for every page property below.
    /// </summary>
    public static string BaseUrl => IsStagingBuild ? StagingBaseUrl : ProductionBaseUrl;

    public static string UpdatesUrl => BuildUrl(BaseUrl, "updates");
    public static string SupportUrl => BuildUrl(BaseUrl, "support");
    public static string FeedbackUrl => BuildUrl(BaseUrl, "feedback");
    public static string AssessmentReviewUrl => BuildUrl(BaseUrl, "request-review");
    public static string ReportBugUrl => BuildUrl(BaseUrl, "report-bug");
    public static string RequestFeatureUrl => BuildUrl(BaseUrl, "request-feature");

    /// <summary>
    /// Always adds a trailing slash, so the segment "support" yields the base, then "/support/".
    /// </summary>
    public static string BuildUrl(string baseUrl, string segment)
        => $"{baseUrl}/{segment}/";
}
