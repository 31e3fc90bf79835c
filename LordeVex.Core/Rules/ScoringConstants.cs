/*
 * Tuning numbers for complexity scoring and level-of-effort estimates, held as compile-time
 * constants. They cover per-object grade thresholds, database score components with point caps
 * (distribution, peak, blockers, concentration), day ranges per object type and grade, effort
 * multipliers, and fixed project overhead. Because they are const, every assembly that reads them
 * has the values compiled in and must be rebuilt after a change.
 */
namespace LordeVex.Core.Rules;

public static class ScoringConstants
{
    /// <summary>
    /// Object thresholds keep low (20) below high (50), and database thresholds keep medium (30)
    /// below high (70).
    /// </summary>
    public const int ComplexityLowThreshold = 20;
    public const int ComplexityHighThreshold = 50;
    public const int DatabaseComplexityHighThreshold = 70;
    public const int DatabaseComplexityMediumThreshold = 30;
    public const int MinScoredObjectsForNonLow = 5;

    // Distribution weights
    public const double DistributionHighWeight = 0.8;
    public const double DistributionMediumWeight = 0.15;
    /// <summary>
    /// The four component caps, 50, 30, 20 and 10, add up to 110 points.
    /// </summary>
    public const int DistributionMaxPoints = 50;

    // Peak score
    public const int PeakTopN = 10;
    public const double PeakScoreDivisor = 5;
    public const int PeakScoreMaxPoints = 30;

    // Blocker points
    public const double BlockerClrPoints = 10;
    public const double BlockerLinkedServerPoints = 10;
    public const double BlockerEncryptedPoints = 5;
    /// <summary>
    /// Raw blocker points 10 + 10 + 5 = 25 exceed this cap of 20.
    /// </summary>
    public const int BlockerMaxPoints = 20;

    // Concentration
    public const int ConcentrationTopN = 5;
    public const double ConcentrationThresholdPct = 50.0;
    public const double ConcentrationScaleDivisor = 5.0;
    public const int ConcentrationMaxPoints = 10;

    // LOE shared constants - tables + supporting objects
    public const double TablePerObjectMinDays = 0.04;
    public const double TablePerObjectMaxDays = 0.08;
    /// <summary>
    /// In each type's ranges, the max for one grade equals the min for the next, for example view
    /// 0.5 and 1.0 days.
    /// </summary>
    public const double ViewLowMinDays = 0.25;
    public const double ViewLowMaxDays = 0.5;
    public const double ViewMediumMinDays = 0.5;
    public const double ViewMediumMaxDays = 1.0;
    public const double ViewHighMinDays = 1.0;
    public const double ViewHighMaxDays = 2.0;
    public const double FunctionLowMinDays = 0.5;
    public const double FunctionLowMaxDays = 1.0;
    public const double FunctionMediumMinDays = 1.0;
    public const double FunctionMediumMaxDays = 2.0;
    public const double FunctionHighMinDays = 2.0;
    public const double FunctionHighMaxDays = 4.0;

    // LOE shared constants - procedures
    public const double ProcedureLowMinDays = 0.5;
    public const double ProcedureLowMaxDays = 1.0;
    public const double ProcedureMediumMinDays = 1.0;
    public const double ProcedureMediumMaxDays = 2.5;
    public const double ProcedureHighMinDays = 2.5;
    public const double ProcedureHighMaxDays = 5.0;

    // LOE modifiers
    public const double ClrExternalNameMultiplier = 3.0;
    /// <summary>
    /// All five multipliers are above 1.0.
    /// </summary>
    public const double EncryptedMultiplier = 1.5;
    public const double CursorMultiplier = 1.5;
    public const double MergeMultiplier = 1.25;
    public const double CrossDatabaseMultiplier = 1.25;

    // Project overhead
    public const double LinkedServerOverheadMinDays = 3.0;
    public const double LinkedServerOverheadMaxDays = 8.0;
    /// <summary>
    /// These two are per assembly, unlike the flat overheads around them.
    /// </summary>
    public const double ClrAssemblyOverheadMinDaysEach = 2.0;
    public const double ClrAssemblyOverheadMaxDaysEach = 5.0;
    public const double EncryptedReviewOverheadMinDays = 1.0;
    public const double EncryptedReviewOverheadMaxDays = 2.0;
    public const double InfrastructureMinDays = 3.0;
    public const double InfrastructureMaxDays = 5.0;
    /// <summary>
    /// A fraction, not a number of days like the other overhead values.
    /// </summary>
    public const double TestingOverheadFactor = 0.25;
}
