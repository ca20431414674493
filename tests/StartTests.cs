/*
 * Checks plugin start-up in two ways. In process, it checks that Harmony has applied every class
 * in the plugin assembly that carries a HarmonyPatch attribute under the plugin's owner id. Out of
 * process, it runs Example.dll twice against a fresh temporary root. The first run must write a
 * config file with every section and default, and the second must keep a value edited between the
 * runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using HarmonyLib;
using Xunit;

namespace FenvoBex.Tests
{
    public class StartTests
    {
        [Fact]
        public void EveryPatchClassIsAppliedAtStart()
        {
            // The plugin must already be loaded, or no patches would be registered to compare
            // against.
            Assert.NotNull(PluginHost.Plugin);
            var applied = Harmony.GetAllPatchedMethods()
                .Select(Harmony.GetPatchInfo)
                .SelectMany(info => info.Prefixes.Concat(info.Postfixes).Concat(info.Transpilers).Concat(info.Finalizers))
                .Where(patch => patch.owner == "com.fenvobex")
                .Select(patch => patch.PatchMethod.DeclaringType)
                .ToHashSet();
            var patchClasses = typeof(FenvoBexPlugin).Assembly.GetTypes()
                .Where(type => type.GetCustomAttributes(typeof(HarmonyPatch), false).Length > 0)
                .ToList();
            // A floor on the count, so an empty type scan cannot pass the next assert with nothing
            // to check.
            Assert.True(patchClasses.Count > 100);
            Assert.Empty(patchClasses.Where(type => !applied.Contains(type)).Select(type => type.FullName));
        }

        [Fact]
        public void ConfigIsWrittenWithDefaultsAndAnEditedValueIsReadBackOnTheNextStart()
        {
            // A GUID-named root means each run starts with no config file, so the first run must
            // write the defaults.
            string root = Path.Combine(Path.GetTempPath(), "fenvobex-start-" + Guid.NewGuid().ToString("N"));
            string cfg = Path.Combine(root, "config", "com.fenvobex.cfg");
            Assert.Contains("FenvoBex v1.2.15 loaded.", RunExample(root));
            string text = File.ReadAllText(cfg);
            foreach (string section in new[] { "[Visuals]", "[Features]", "[OptIns]", "[Tuning]", "[Fire Tuning - Wood]", "[Fire Tuning - Core Wood]", "[Fire Tuning - Ancient Bark]" })
                Assert.Contains(section, text);
            Assert.Contains("BrightnessPercent = 100", text);
            Assert.Contains("WoodFireColors = true", text);

            // Two values are edited on disk. The next start must read them back rather than
            // overwrite them with defaults.
            File.WriteAllText(cfg, text.Replace("BrightnessPercent = 100", "BrightnessPercent = 150").Replace("WoodFireColors = true", "WoodFireColors = false"));
            RunExample(root);
            text = File.ReadAllText(cfg);
            Assert.Contains("BrightnessPercent = 150", text);
            Assert.Contains("WoodFireColors = false", text);
        }

        private static string RunExample(string root)
        {
            string example = Path.Combine(AppContext.BaseDirectory, "Example.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(example);
            start.ArgumentList.Add(root);
            using Process process = Process.Start(start);
            // Standard output and standard error are read to the end and joined into one string
            // for the asserts, and the process must exit with code zero.
            string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }
}
