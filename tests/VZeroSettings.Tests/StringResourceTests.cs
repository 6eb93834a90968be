/*
 * Reads the English and Japanese string dictionaries from the test output as plain XML and checks
 * that both define the same x:Key set. It then scans every .cs and .xaml file under src for
 * resource keys named in code or markup. It fails listing any key found in neither the dictionary
 * nor a local XAML x:Key, unless the key has one of the excluded prefixes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Welbetor.VZeroSettings.Tests
{
    /// <summary>
    /// The two strings dictionaries, read as plain XML (no WPF at run time).
    /// </summary>
    public class StringResourceTests
    {
        /// <summary>
        /// x:Key lives in the XAML language namespace, so the attribute lookup needs this namespace
        /// rather than a plain Key.
        /// </summary>
        private static readonly XNamespace XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>
        /// Each pattern captures the key in group 1. Only literal string keys are found, so keys
        /// built at run time go unchecked.
        /// </summary>
        private static readonly Regex[] KeyUsePatterns =
        {
            new Regex(@"GetString\(\s*""([^""]+)""\s*\)"),
            new Regex(@"GetResource\(\s*""([^""]+)""\s*\)"),
            new Regex(@"\{(?:Dynamic|Static)Resource\s+([^}\s]+)\s*\}"),
            new Regex(@"SetResourceReference\([^,;]+,\s*""([^""]+)""\s*\)"),
        };

        private static HashSet<string> ReadKeys(string fileName)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", fileName);
            // Elements without an x:Key are dropped, and duplicate keys collapse into one set
            // entry.
            return new HashSet<string>(XDocument.Load(path).Descendants()
                .Select(e => (string)e.Attribute(XamlNs + "Key"))
                .Where(k => k != null));
        }

        private static string FindSrcDirectory()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the output folder to the one holding src/VZeroSettings.csproj. dir
            // becomes null past the drive root, which the assert below reports.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "src", "VZeroSettings.csproj")))
                dir = dir.Parent;
            Assert.True(dir != null, "src/VZeroSettings.csproj not found above the test output");
            return Path.Combine(dir.FullName, "src");
        }

        private static IEnumerable<string> SourceFiles(string src)
        {
            return Directory.EnumerateFiles(src, "*.*", SearchOption.AllDirectories)
                .Where(f => f.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Where(f =>
                {
                    // The path is made relative to src with forward slashes, so obj and bin output
                    // is skipped whichever separator the OS uses.
                    var rel = f.Substring(src.Length).Replace('\\', '/');
                    return !rel.Contains("/obj/") && !rel.Contains("/bin/");
                });
        }

        [Fact]
        public void BothLanguages_HoldTheSameKeys()
        {
            var en = ReadKeys("Strings_en_US.xaml");
            var ja = ReadKeys("Strings_ja_JP.xaml");

            Assert.NotEmpty(en);
            // Checking Except in both directions fails on a key present in only one language.
            Assert.Empty(en.Except(ja));
            Assert.Empty(ja.Except(en));
        }

        [Fact]
        public void EveryKeyNamedInSource_IsDefined()
        {
            var defined = ReadKeys("Strings_en_US.xaml");
            var src = FindSrcDirectory();
            var used = new HashSet<string>();
            var local = new HashSet<string>();

            foreach (var file in SourceFiles(src))
            {
                var name = Path.GetFileName(file);
                // The dictionaries themselves are skipped so their entries do not count as local
                // keys.
                if (name.StartsWith("Strings_", StringComparison.OrdinalIgnoreCase))
                    continue;
                var text = File.ReadAllText(file);
                foreach (var pattern in KeyUsePatterns)
                    foreach (Match m in pattern.Matches(text))
                        used.Add(m.Groups[1].Value);
                // Keys defined by x:Key in any XAML file count as local and need not be in the
                // strings dictionary.
                if (name.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                    foreach (Match m in Regex.Matches(text, @"x:Key=""([^""]+)"""))
                        local.Add(m.Groups[1].Value);
            }

            // Example: {StaticResource Colors.Back} is ignored by its prefix, while
            // GetString("Foo") fails unless some dictionary or local x:Key defines Foo.
            var missing = used
                .Where(k => !local.Contains(k))
                .Where(k => !k.StartsWith("Colors.", StringComparison.Ordinal) && !k.StartsWith("Icon", StringComparison.Ordinal))
                .Where(k => !defined.Contains(k))
                .OrderBy(k => k, StringComparer.Ordinal)
                .ToList();

            // Guards against a vacuous pass when src is found but no pattern matches anything.
            Assert.True(used.Count > 0, "no resource keys found under " + src);
            Assert.True(missing.Count == 0, "missing keys: " + string.Join(", ", missing));
        }
    }
}
