/*
 * Writes SQL DDL text into one output directory, which the constructor creates up front.
 * WriteTableDdlAsync derives a "schema_table.sql" name and hands it to WriteDdlFileAsync, which
 * overwrites any file of the same name.
 */
using System.IO;

namespace LordeVex.Infrastructure.FileSystem
{
    public class OutputWriter
    {
        private readonly string _outputDirectory;

        public OutputWriter(string outputDirectory)
        {
            _outputDirectory = outputDirectory ?? throw new ArgumentNullException(nameof(outputDirectory));
            
            if (!Directory.Exists(_outputDirectory))
            {
                Directory.CreateDirectory(_outputDirectory);
            }
        }

        public async Task WriteDdlFileAsync(string fileName, string content, CancellationToken cancellationToken = default)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException("File name cannot be null or empty.", nameof(fileName));
            }

            var filePath = Path.Combine(_outputDirectory, fileName);
            await File.WriteAllTextAsync(filePath, content, cancellationToken);
        }

        public async Task WriteTableDdlAsync(string schemaName, string tableName, string ddl, CancellationToken cancellationToken = default)
        {
            var fileName = $"{SanitizeFileName(schemaName)}_{SanitizeFileName(tableName)}.sql";
            await WriteDdlFileAsync(fileName, ddl, cancellationToken);
        }

        private static string SanitizeFileName(string name)
        {
            // Blank names fall back to "unnamed", so two blank table names in one schema map to
            // the same file and the later write replaces the earlier one.
            if (string.IsNullOrWhiteSpace(name))
            {
                return "unnamed";
            }

            var invalidChars = Path.GetInvalidFileNameChars();
            // Each character invalid in a file name becomes '_', so schema "a/b" and table "c"
            // give "a_b_c.sql".
            var sanitized = new string(name.Select(c => invalidChars.Contains(c) ? '_' : c).ToArray());
            
            // Limit length to avoid path too long issues
            if (sanitized.Length > 100)
            {
                // The cut applies to each part separately, so a full file name can reach 100 + 1 +
                // 100 + 4 = 205 characters.
                sanitized = sanitized.Substring(0, 100);
            }

            return sanitized;
        }
    }
}
