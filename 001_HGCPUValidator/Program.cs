/*
 * Runs one CPU check per launch: the optional handoff is read, validated and turned into HTML,
 * which is written to a fixed temp file, replaced on each run, and opened by the shell.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace HG_CPU_Validator
{
    internal static class Program
    {
        // Reads the handoff PelreNix passes after --handoff-cpu, validates the CPU and opens the HTML report.
        [STAThread]
        private static int Main(string[] args)
        {
            int i = Array.IndexOf(args, "--handoff-cpu");
            // The handoff is null when the flag is absent, is the last argument, or names no
            // existing file; the validator and the report then both receive null.
            HGCVHandoffData? handoff = i >= 0 && i + 1 < args.Length && File.Exists(args[i + 1])
                ? JsonSerializer.Deserialize<HGCVHandoffData>(File.ReadAllText(args[i + 1]))
                : null;

            var result = new CpuValidator().ValidateAsync(handoff).GetAwaiter().GetResult();
            string reportPath = Path.Combine(Path.GetTempPath(), "hg_cpu_report.html");
            File.WriteAllText(reportPath, CpuReportGenerator.Generate(result, handoff));
            Process.Start(new ProcessStartInfo(reportPath) { UseShellExecute = true });
            return 0;
        }
    }
}
