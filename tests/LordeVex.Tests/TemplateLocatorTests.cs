/*
 * Checks that TemplateLocator.Resolve returns the full path of a template in the templates folder
 * beside the running assembly, and throws FileNotFoundException when the file is absent; the GUID
 * name avoids clashing with real templates.
 */
using LordeVex.Infrastructure.FileSystem;

namespace LordeVex.Tests;

public class TemplateLocatorTests
{
    [Fact]
    public void Finds_a_template_beside_the_program_and_throws_for_a_missing_one()
    {
        var name = Guid.NewGuid().ToString("N") + ".html";
        var dir = Path.Combine(AppContext.BaseDirectory, "templates");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, name), "<html/>");

        Assert.Equal(Path.Combine(dir, name), TemplateLocator.Resolve(name));
        Assert.Throws<FileNotFoundException>(() => TemplateLocator.Resolve("missing-" + name));
    }
}
