namespace LordeVex.Core.Rules;

/// <summary>
/// Engine tuning knobs with default values.
/// Bind to the <c>scoring</c> section of appsettings.json.
/// </summary>
public sealed class ScoringOptions
{
    /// <summary>
    /// Section name used for binding. Property names below are the configuration keys.
    /// </summary>
    public const string Section = "scoring";

    // ---- Complexity score thresholds (RiskCalculator) ----
    public int DatabaseComplexityHighThreshold { get; set; } = 70;
    /// <summary>
    /// Keep Medium below High: LoeCalculator tests High first, so scores from Medium up to just
    /// under High are "moderate".
    /// </summary>
    public int DatabaseComplexityMediumThreshold { get; set; } = 30;
    public int MinScoredObjectsForNonLow { get; set; } = 5;

    // ---- Risk score components (RiskCalculator) ----
    public double DistributionHighWeight { get; set; } = 0.8;
    public double DistributionMediumWeight { get; set; } = 0.15;
    public int DistributionMaxPoints { get; set; } = 50;

    public int PeakTopN { get; set; } = 10;
    public double PeakScoreDivisor { get; set; } = 5.0;
    public int PeakScoreMaxPoints { get; set; } = 30;

    public double BlockerClrPoints { get; set; } = 10.0;
    public double BlockerLinkedServerPoints { get; set; } = 10.0;
    public double BlockerEncryptedPoints { get; set; } = 5.0;
    public int BlockerMaxPoints { get; set; } = 20;

    public int ConcentrationTopN { get; set; } = 5;
    public double ConcentrationThresholdPct { get; set; } = 50.0;
    public double ConcentrationScaleDivisor { get; set; } = 5.0;
    public int ConcentrationMaxPoints { get; set; } = 10;

    // ---- Per-object complexity thresholds ----
    public int ComplexityLowThreshold { get; set; } = 20;
    /// <summary>
    /// These defaults equal ComplexityCalculator's own constants (20 and 50). That class reads its
    /// constants, so changing these does not change object levels there.
    /// </summary>
    public int ComplexityHighThreshold { get; set; } = 50;

    // ---- LoE day weights (LoeCalculator) ----
    public double TablePerObjectMinDays { get; set; } = 0.04;
    /// <summary>
    /// Days per table, multiplied by the table count.
    /// </summary>
    public double TablePerObjectMaxDays { get; set; } = 0.08;

    /// <summary>
    /// Each Min/Max pair is used directly as a range, so a min should not exceed its max.
    /// </summary>
    public double ViewLowMinDays { get; set; } = 0.25;
    public double ViewLowMaxDays { get; set; } = 0.5;
    public double ViewMediumMinDays { get; set; } = 0.5;
    public double ViewMediumMaxDays { get; set; } = 1.0;
    public double ViewHighMinDays { get; set; } = 1.0;
    public double ViewHighMaxDays { get; set; } = 2.0;

    public double FunctionLowMinDays { get; set; } = 0.5;
    public double FunctionLowMaxDays { get; set; } = 1.0;
    public double FunctionMediumMinDays { get; set; } = 1.0;
    public double FunctionMediumMaxDays { get; set; } = 2.0;
    public double FunctionHighMinDays { get; set; } = 2.0;
    public double FunctionHighMaxDays { get; set; } = 4.0;

    public double ProcedureLowMinDays { get; set; } = 0.5;
    public double ProcedureLowMaxDays { get; set; } = 1.0;
    public double ProcedureMediumMinDays { get; set; } = 1.0;
    public double ProcedureMediumMaxDays { get; set; } = 2.5;
    public double ProcedureHighMinDays { get; set; } = 2.5;
    public double ProcedureHighMaxDays { get; set; } = 5.0;

    // ---- Rule multipliers ----
    public double ClrExternalNameMultiplier { get; set; } = 3.0;
    /// <summary>
    /// Multipliers compound with each other and scale only the max days of an object.
    /// </summary>
    public double EncryptedMultiplier { get; set; } = 1.5;
    public double CursorMultiplier { get; set; } = 1.5;
    public double MergeMultiplier { get; set; } = 1.25;
    public double CrossDatabaseMultiplier { get; set; } = 1.25;

    // ---- DB-level overheads ----
    public double LinkedServerOverheadMinDays { get; set; } = 3.0;
    /// <summary>
    /// Overheads are added once per database when the matching risk driver exists.
    /// </summary>
    public double LinkedServerOverheadMaxDays { get; set; } = 8.0;
    public double ClrAssemblyOverheadMinDaysEach { get; set; } = 2.0;
    public double ClrAssemblyOverheadMaxDaysEach { get; set; } = 5.0;
    public double EncryptedReviewOverheadMinDays { get; set; } = 1.0;
    public double EncryptedReviewOverheadMaxDays { get; set; } = 2.0;
    public double InfrastructureMinDays { get; set; } = 3.0;
    public double InfrastructureMaxDays { get; set; } = 5.0;
    /// <summary>
    /// Fraction of conversion days. The value 0.25 is shown as 25% in the notes and assumptions.
    /// </summary>
    public double TestingOverheadFactor { get; set; } = 0.25;
}
