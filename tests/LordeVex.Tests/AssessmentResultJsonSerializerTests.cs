/*
 * Round-trips an assessment through the JSON serializer. The test saves to a file in a new temp
 * subfolder, reads the raw text to check camelCase property names and lowercase enum names, then
 * loads the file back and compares fields. A second case shows that a file holding a JSON null is
 * refused rather than returned as null.
 */
using LordeVex.Core.Models;
using LordeVex.Core.Models.Assessment;
using LordeVex.Infrastructure.FileSystem;

namespace LordeVex.Tests;

public class AssessmentResultJsonSerializerTests
{
    [Fact]
    public async Task Saves_camel_case_json_with_enum_names_and_loads_it_back()
    {
        var result = new AssessmentResult
        {
            Source = new SourceSystemInfo { ServerName = "srv", DatabaseName = "Sales" },
            Summary = new AssessmentSummary { MigrationComplexityScore = 42, KeyFindings = ["one"] },
            Objects = [new AssessmentObject { ObjectType = "View", Name = "v", Complexity = new ObjectComplexity { Level = ComplexityLevel.High, Score = 60, Drivers = ["Cursor Usage"] } }],
            Loe = new LoeEstimate { TotalMinDays = 1.5, Workstreams = [new LoeWorkstreamEstimate { Workstream = "Views", MaxDays = 2 }] }
        };
        // The GUID-named folder does not exist yet, so the test passes only if SaveAsync creates
        // it.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "assessment.json");
        var serializer = new AssessmentResultJsonSerializer();

        await serializer.SaveAsync(result, path);
        var json = await File.ReadAllTextAsync(path);
        var loaded = await serializer.LoadAsync(path);

        // The space after the colon comes from indented output, so these exact substrings rely on
        // that formatting.
        Assert.Contains("\"migrationComplexityScore\": 42", json);
        // The enum is written as its lowercase name, not its number.
        Assert.Contains("\"level\": \"high\"", json);
        // AssessmentId is never set in this test, so this checks that its default value survives
        // the round trip.
        Assert.Equal(result.Metadata.AssessmentId, loaded.Metadata.AssessmentId);
        Assert.Equal("Sales", loaded.Source.DatabaseName);
        Assert.Equal(["one"], loaded.Summary.KeyFindings);
        Assert.Equal(ComplexityLevel.High, loaded.Objects[0].Complexity!.Level);
        Assert.Equal(["Cursor Usage"], loaded.Objects[0].Complexity!.Drivers);
        Assert.Equal(2, loaded.Loe.Workstreams[0].MaxDays);
    }

    [Fact]
    public async Task Loading_a_json_null_throws()
    {
        var path = Path.GetTempFileName();
        // Valid JSON that deserializes to null has to raise InvalidOperationException.
        await File.WriteAllTextAsync(path, "null");

        await Assert.ThrowsAsync<InvalidOperationException>(() => new AssessmentResultJsonSerializer().LoadAsync(path));
    }
}
