/*
 * Builds ScoringOptions from an optional JSON file plus environment variables carrying the
 * LORDEVEX_ prefix, binding the "scoring" section onto a fresh instance so that any property with
 * no matching key keeps its default value.
 */
using Microsoft.Extensions.Configuration;
using LordeVex.Core.Rules;

namespace LordeVex.Infrastructure.Configuration;

public static class ScoringOptionsLoader
{
    private const string EnvPrefix = "LORDEVEX_";

    /// <summary>
    /// Environment variables are added after the JSON file, so they override it; for example
    /// LORDEVEX_scoring__X overrides scoring:X.
    /// </summary>
    public static ScoringOptions Load(string? appSettingsPath = null)
    {
        appSettingsPath ??= Path.Combine(AppContext.BaseDirectory, "appsettings.json");

        var builder = new ConfigurationBuilder()
            .SetBasePath(Path.GetDirectoryName(appSettingsPath) ?? AppContext.BaseDirectory);

        // A missing file is skipped, so the result can come from environment variables alone or be
        // all defaults.
        if (File.Exists(appSettingsPath))
            builder.AddJsonFile(Path.GetFileName(appSettingsPath), optional: true, reloadOnChange: false);

        builder.AddEnvironmentVariables(prefix: EnvPrefix);

        var config = builder.Build();

        var options = new ScoringOptions();
        config.GetSection("scoring").Bind(options);

        return options;
    }
}
