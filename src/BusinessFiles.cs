/*
 * Supports file-based imports: it lists the files of a folder, moves a handled file into a backup
 * folder, and turns CSV lines into typed objects. ReadCsv maps the header's columns to writable
 * public properties through reflection and converts each text value to the property's type. Split
 * cuts one line into fields and handles quoted fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Business
{
    /// <summary>
    /// Files of the batch imports: listing, backup and CSV reading.
    /// </summary>
    public static class BusinessFiles
    {
        /// <summary>The files of the folder matching the pattern (none when the folder does not exist).</summary>
        public static IEnumerable<string> GetDirectoryFiles(string repository, string pattern)
        {
            // A missing folder gives an empty sequence instead of an exception.
            return Directory.Exists(repository) ? Directory.GetFiles(repository, pattern) : new string[0];
        }

        /// <summary>Moves the file into the "backup" sub-folder of the repository, its name prefixed with the time; returns the new path.</summary>
        public static string MoveToBackupDirectory(string repository, string filePath)
        {
            var folder = Path.Combine(repository, "backup");
            Directory.CreateDirectory(folder);
            // The file name gets a prefix of the current time down to the second, so earlier
            // backups of the same name are kept apart.
            var target = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Path.GetFileName(filePath));
            File.Move(filePath, target);
            return target;
        }

        /// <summary>
        /// Reads a CSV file (fields may be quoted with "), one object per line after the header. Columns fill the
        /// properties named in the header (case ignored), or the properties in declaration order when byPosition.
        /// </summary>
        public static IEnumerable<T> ReadCsv<T>(string path, bool byPosition = false, string delimiter = ";", bool trimValues = false, Encoding encoding = null)
        {
            // Blank lines are dropped first, so the first non-blank line is taken as the header.
            var lines = File.ReadAllLines(path, encoding ?? Encoding.UTF8).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            var result = new List<T>();
            if (lines.Count == 0)
            {
                return result;
            }
            var writable = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite).ToList();
            var header = Split(lines[0], delimiter);
            var columns = byPosition
                ? writable
                : header.Select(h => writable.FirstOrDefault(p => string.Equals(p.Name, h.Trim(), StringComparison.OrdinalIgnoreCase))).ToList();
            foreach (var line in lines.Skip(1))
            {
                var values = Split(line, delimiter);
                var item = Activator.CreateInstance<T>();
                // The loop stops at the shorter of values and columns. Extra values are ignored,
                // and properties with no value keep their defaults.
                for (int i = 0; i < values.Count && i < columns.Count; i++)
                {
                    var property = columns[i];
                    if (property == null)
                    {
                        continue;
                    }
                    var value = trimValues ? values[i].Trim() : values[i];
                    // A nullable type is unwrapped, so an int? property receives "12" converted as
                    // an int.
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    // An empty value is never converted for a non-string type, so the property
                    // keeps its default (null for a nullable).
                    if (value.Length == 0 && type != typeof(string))
                    {
                        continue;
                    }
                    // Enums are parsed by name without regard to case. Other types use the
                    // invariant culture, so "3.5" reads as three and a half whatever the machine's
                    // culture.
                    property.SetValue(item, type.IsEnum ? Enum.Parse(type, value, true) : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture));
                }
                result.Add(item);
            }
            return result;
        }

        static List<string> Split(string line, string delimiter)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    // Inside quotes, a doubled quote stands for one literal quote: "say ""hi"""
                    // gives say "hi".
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"' && field.Length == 0)
                {
                    quoted = true;
                }
                else if (string.CompareOrdinal(line, i, delimiter, 0, delimiter.Length) == 0)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    // Skips the rest of a delimiter longer than one character. For example,
                    // "a;b";c gives the two fields a;b and c.
                    i += delimiter.Length - 1;
                }
                else
                {
                    field.Append(c);
                }
            }
            // The last field is always added, so a trailing delimiter gives a final empty field:
            // "a;" gives "a" and "".
            fields.Add(field.ToString());
            return fields;
        }
    }
}
