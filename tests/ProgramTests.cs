/*
 * Runs TestExpiry.exe under mono and checks its console timings. Closing stdin makes the program
 * read end-of-input at its "Hit Enter to continue" prompt. The output is split at that prompt, and
 * the timing lines in each half are checked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WcfCachingBehavior.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void TestExpiryCachesThenExpiresAfterEachUpdate()
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestExpiry.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            string output;
            using (var process = Process.Start(start))
            {
                process.StandardInput.Close();
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child.
                output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000), output);
            }

            // Exactly one prompt must appear, which gives two segments.
            var parts = output.Split(new[] { "Hit Enter to continue" }, StringSplitOptions.None);
            Assert.Equal(2, parts.Length);
            var first = Times(parts[0]);
            var second = Times(parts[1]);
            Assert.Equal(5, first.Length);
            Assert.Equal(5, second.Length);
            // The first call runs the slow body; the next four in that segment must come back from
            // the cache in under 2000.
            Assert.True(first[0] >= 2000, output);
            Assert.All(first.Skip(1), t => Assert.True(t < 2000, output));
            // After the prompt, every call from the second one on must take 2000 or more, so no
            // cached result is reused.
            Assert.All(second.Skip(1), t => Assert.True(t >= 2000, output));
            Assert.Contains("Count===0", output);
        }

        static long[] Times(string text)
        {
            // For example, "It took 2013" adds 2013 to the array.
            return Regex.Matches(text, @"It took (\d+)").Cast<Match>().Select(m => long.Parse(m.Groups[1].Value)).ToArray();
        }
    }
}
