/*
 * Parses a text stream line by line into a dictionary with case-sensitive keys; the StreamReader
 * disposes the stream when reading ends.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BackItUp.Infrastructure.Provider
{
    /// <summary>
    /// Reads a resource table: one KEY=value entry a line; blank lines and lines starting with #
    /// are skipped.
    /// </summary>
    public static class ResourceTable
    {
        public static Dictionary<string, string> Read(Stream stream)
        {
            var entries = new Dictionary<string, string>(StringComparer.Ordinal);
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    int separator = line.IndexOf('=');
                    // A line without '=', or one that starts with it, is skipped, and a later
                    // duplicate key overwrites the earlier one. For example, " A = b=c " gives key
                    // A and value b=c.
                    if (line.Length == 0 || line[0] == '#' || separator <= 0)
                    {
                        continue;
                    }
                    entries[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }
            return entries;
        }
    }
}
