/*
 * Checks that scoring options load from the file's scoring section, that a LORDEVEX_-prefixed
 * variable using a double underscore as section separator overrides a file value, and that omitted
 * keys keep their defaults.
 */
using LordeVex.Infrastructure.Configuration;

namespace LordeVex.Tests;

[Collection("Environment")]
public class ScoringOptionsLoaderTests
{
    [Fact]
    public void Reads_the_scoring_section_and_lets_environment_variables_override_it()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(path, """{ "scoring": { "CursorMultiplier": 2.0, "PeakTopN": 3 } }""");
        // Set before Load so the override is read, and cleared in finally because other tests in
        // this collection read these options.
        Environment.SetEnvironmentVariable("LORDEVEX_scoring__PeakTopN", "7");
        try
        {
            var options = ScoringOptionsLoader.Load(path);

            Assert.Equal(2.0, options.CursorMultiplier);
            Assert.Equal(7, options.PeakTopN);
            Assert.Equal(1.25, options.MergeMultiplier);   // not in the file: the default
        }
        finally
        {
            Environment.SetEnvironmentVariable("LORDEVEX_scoring__PeakTopN", null);
        }
    }
}
