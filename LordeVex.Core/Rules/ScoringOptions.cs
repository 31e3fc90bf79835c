/*
 * Holds every tunable threshold, weight, multiplier and day range as a settable property
 * initialised from ScoringConstants. A configuration binding or a caller can replace any value,
 * and any property left untouched keeps its constant. LoeCalculator reads the day weights,
 * multipliers, overheads, testing factor and database thresholds from one instance, and creates a
 * fresh default instance when given none.
 */
namespace LordeVex.Core.Rules;

/// <summary>
/// Engine tuning knobs with default values.
/// Bind to the <c>scoring</c> section of appsettings.json.
/// </summary>
public sealed class ScoringOptions
{
    /// <summary>
    /// Name of the configuration section these properties bind to.
    /// </summary>
    public const string Section = "scoring";

    // ---- Complexity score thresholds (AssessmentMapper) ----
    public int DatabaseComplexityHighThreshold { get; set; } = ScoringConstants.DatabaseComplexityHighThreshold;
    /// <summary>
    /// LoeCalculator tests the high threshold before this one, so the pair only makes sense with
    /// medium below high. Together they choose the "low", "moderate" or "significant" wording, not
    /// any day figure.
    /// </summary>
    public int DatabaseComplexityMediumThreshold { get; set; } = ScoringConstants.DatabaseComplexityMediumThreshold;
    public int MinScoredObjectsForNonLow { get; set; } = ScoringConstants.MinScoredObjectsForNonLow;

    // ---- Risk score components (AssessmentMapper) ----
    public double DistributionHighWeight { get; set; } = ScoringConstants.DistributionHighWeight;
    public double DistributionMediumWeight { get; set; } = ScoringConstants.DistributionMediumWeight;
    public int DistributionMaxPoints { get; set; } = ScoringConstants.DistributionMaxPoints;

    public int PeakTopN { get; set; } = ScoringConstants.PeakTopN;
    public double PeakScoreDivisor { get; set; } = ScoringConstants.PeakScoreDivisor;
    public int PeakScoreMaxPoints { get; set; } = ScoringConstants.PeakScoreMaxPoints;

    public double BlockerClrPoints { get; set; } = ScoringConstants.BlockerClrPoints;
    public double BlockerLinkedServerPoints { get; set; } = ScoringConstants.BlockerLinkedServerPoints;
    public double BlockerEncryptedPoints { get; set; } = ScoringConstants.BlockerEncryptedPoints;
    public int BlockerMaxPoints { get; set; } = ScoringConstants.BlockerMaxPoints;

    public int ConcentrationTopN { get; set; } = ScoringConstants.ConcentrationTopN;
    public double ConcentrationThresholdPct { get; set; } = ScoringConstants.ConcentrationThresholdPct;
    public double ConcentrationScaleDivisor { get; set; } = ScoringConstants.ConcentrationScaleDivisor;
    public int ConcentrationMaxPoints { get; set; } = ScoringConstants.ConcentrationMaxPoints;

    // ---- Per-object complexity thresholds ----
    public int ComplexityLowThreshold { get; set; } = ScoringConstants.ComplexityLowThreshold;
    /// <summary>
    /// ComplexityCalculator reads the same ScoringConstants (20 and 50) directly, so changing these
    /// does not change object levels there.
    /// </summary>
    public int ComplexityHighThreshold { get; set; } = ScoringConstants.ComplexityHighThreshold;

    // ---- LoE day weights (LoeCalculator) ----
    public double TablePerObjectMinDays { get; set; } = ScoringConstants.TablePerObjectMinDays;
    /// <summary>
    /// Multiplied by the inventory table count. Min and max are applied separately, so keep min at
    /// or below max for this pair and for every pair below.
    /// </summary>
    public double TablePerObjectMaxDays { get; set; } = ScoringConstants.TablePerObjectMaxDays;

    /// <summary>
    /// View, function and procedure pairs are looked up by object type and complexity level; a
    /// level other than Low or Medium uses the High pair.
    /// </summary>
    public double ViewLowMinDays { get; set; } = ScoringConstants.ViewLowMinDays;
    public double ViewLowMaxDays { get; set; } = ScoringConstants.ViewLowMaxDays;
    public double ViewMediumMinDays { get; set; } = ScoringConstants.ViewMediumMinDays;
    public double ViewMediumMaxDays { get; set; } = ScoringConstants.ViewMediumMaxDays;
    public double ViewHighMinDays { get; set; } = ScoringConstants.ViewHighMinDays;
    public double ViewHighMaxDays { get; set; } = ScoringConstants.ViewHighMaxDays;

    public double FunctionLowMinDays { get; set; } = ScoringConstants.FunctionLowMinDays;
    public double FunctionLowMaxDays { get; set; } = ScoringConstants.FunctionLowMaxDays;
    public double FunctionMediumMinDays { get; set; } = ScoringConstants.FunctionMediumMinDays;
    public double FunctionMediumMaxDays { get; set; } = ScoringConstants.FunctionMediumMaxDays;
    public double FunctionHighMinDays { get; set; } = ScoringConstants.FunctionHighMinDays;
    public double FunctionHighMaxDays { get; set; } = ScoringConstants.FunctionHighMaxDays;

    /// <summary>
    /// Procedure rates also price any object whose type is neither View nor Function, such as a CLR
    /// object of another type.
    /// </summary>
    public double ProcedureLowMinDays { get; set; } = ScoringConstants.ProcedureLowMinDays;
    public double ProcedureLowMaxDays { get; set; } = ScoringConstants.ProcedureLowMaxDays;
    public double ProcedureMediumMinDays { get; set; } = ScoringConstants.ProcedureMediumMinDays;
    public double ProcedureMediumMaxDays { get; set; } = ScoringConstants.ProcedureMediumMaxDays;
    public double ProcedureHighMinDays { get; set; } = ScoringConstants.ProcedureHighMinDays;
    public double ProcedureHighMaxDays { get; set; } = ScoringConstants.ProcedureHighMaxDays;

    // ---- Rule multipliers ----
    public double ClrExternalNameMultiplier { get; set; } = ScoringConstants.ClrExternalNameMultiplier;
    /// <summary>
    /// Multipliers scale only the max side of an object's range and compound when several drivers
    /// are present; a value of 1.0 leaves the range unchanged.
    /// </summary>
    public double EncryptedMultiplier { get; set; } = ScoringConstants.EncryptedMultiplier;
    public double CursorMultiplier { get; set; } = ScoringConstants.CursorMultiplier;
    public double MergeMultiplier { get; set; } = ScoringConstants.MergeMultiplier;
    public double CrossDatabaseMultiplier { get; set; } = ScoringConstants.CrossDatabaseMultiplier;

    // ---- DB-level overheads ----
    public double LinkedServerOverheadMinDays { get; set; } = ScoringConstants.LinkedServerOverheadMinDays;
    public double LinkedServerOverheadMaxDays { get; set; } = ScoringConstants.LinkedServerOverheadMaxDays;
    /// <summary>
    /// Although named per item, these are added only once when the CLR assembly risk driver is
    /// present, not once per assembly.
    /// </summary>
    public double ClrAssemblyOverheadMinDaysEach { get; set; } = ScoringConstants.ClrAssemblyOverheadMinDaysEach;
    public double ClrAssemblyOverheadMaxDaysEach { get; set; } = ScoringConstants.ClrAssemblyOverheadMaxDaysEach;
    public double EncryptedReviewOverheadMinDays { get; set; } = ScoringConstants.EncryptedReviewOverheadMinDays;
    public double EncryptedReviewOverheadMaxDays { get; set; } = ScoringConstants.EncryptedReviewOverheadMaxDays;
    /// <summary>
    /// Infrastructure days are added to the totals as given, with no scaling before the final sum.
    /// </summary>
    public double InfrastructureMinDays { get; set; } = ScoringConstants.InfrastructureMinDays;
    public double InfrastructureMaxDays { get; set; } = ScoringConstants.InfrastructureMaxDays;
    /// <summary>
    /// A fraction, not a percentage: it multiplies conversion effort, and 0.25 is shown as "25%" in
    /// the notes and assumptions.
    /// </summary>
    public double TestingOverheadFactor { get; set; } = ScoringConstants.TestingOverheadFactor;
}
