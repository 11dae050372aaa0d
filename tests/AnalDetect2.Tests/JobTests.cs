/*
 * Runs whole jobs through the forms on generated CSV files of "group,time,detected" lines.
 * FormMain.open reads a file, fills Module1's pooled draws and returns the FormDrawing, whose
 * parameter buttons set the fitted p, a and b. Closing that form writes a .log beside the data
 * file. Since every test reads Module1's static fields, the tests run one at a time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

// The forms and Module1's shared fields allow one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnalDetect2.Tests
{
    /// <summary>
    /// The program's jobs, run through FormMain and FormDrawing as the Open button joins them.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Each call gets its own temporary directory, so the data.log that the job derives from
        /// this path never collides between tests.
        /// </summary>
        static string file(string text)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "data.csv");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// 300 records a group drawn from the detection curve with p = 0.3, a = 3, b = 2.
        /// </summary>
        static string simulated()
        {
            Random rnd = new Random(7);
            StringBuilder sb = new StringBuilder();
            for (int g = 1; g <= 2; g++)
            {
                // Group 1's floor is p = 0.3, and group 2's floor is 1 - p = 0.7, which is the
                // mirror the likelihood assumes.
                double floor = g == 1 ? 0.3 : 0.7;
                for (int i = 0; i < 300; i++)
                {
                    double t = rnd.NextDouble() * 10.0;
                    // For example, at t = 3 in group 1, q = 0.3 + 0.7 · (1 - e⁻¹) ≈ 0.742.
                    double q = floor + (1.0 - floor) * (1.0 - Math.Exp(-Math.Pow(t / 3.0, 2.0)));
                    // The invariant culture writes the decimal point as '.' whatever the machine's
                    // locale.
                    sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", g, t, rnd.NextDouble() < q ? 1 : 0));
                }
            }
            return file(sb.ToString());
        }

        static unsafe double mean(double* x)
        {
            double s = 0.0;
            for (int i = 0; i < Module1.hg; i++) s += x[i];
            // Module1.hg must already hold the pooled count, so this is only valid after open has
            // run.
            return s / Module1.hg;
        }

        [Fact]
        public unsafe void OpenFitsTheSimulatedCurve()
        {
            FormMain main = new FormMain();
            main.Show();
            FormDrawing fd = main.open(simulated());
            // The test expects 40000 pooled draws for each parameter.
            Assert.Equal(40000, Module1.hg);
            Assert.InRange(mean(Module1.hk), 0.25, 0.35);
            Assert.InRange(mean(Module1.hj), 2.5, 3.5);
            Assert.InRange(mean(Module1.hi), 1.5, 2.5);
            Assert.True(fd.Controls["buttonP"].Enabled);
            fd.Close();
            main.Close();
        }

        [Fact]
        public unsafe void ParameterButtonsFitTheMeansAndPFsFollowsTheThird()
        {
            string path = simulated();
            FormMain main = new FormMain();
            main.Show();
            FormDrawing fd = main.open(path);
            Button pfs = (Button)fd.Controls["buttonPFs"];
            ((Button)fd.Controls["buttonP"]).PerformClick();
            ((Button)fd.Controls["buttonA"]).PerformClick();
            // With only P and A done, PFs stays disabled; it needs all three fits.
            Assert.False(pfs.Enabled);
            ((Button)fd.Controls["buttonB"]).PerformClick();
            Assert.True(pfs.Enabled);
            Assert.Equal(mean(Module1.hk), Module1.hf, 9);
            Assert.Equal(mean(Module1.hj), Module1.he, 9);
            Assert.Equal(mean(Module1.hi), Module1.hd, 9);
            pfs.PerformClick();
            ((Button)fd.Controls["buttonClose"]).PerformClick();
            string log = File.ReadAllText(Path.ChangeExtension(path, ".log"));
            Assert.Contains("b = " + Module1.hd, log);
            // x50 = a · (ln 2)^(1/b) is the time where q reaches 0.5, since (t/a)^b = ln 2 there.
            Assert.Contains("x50 = " + mean(Module1.hh), log);
        }

        [Fact]
        public void OpenNamesABadLineAndRunsNothing()
        {
            string path = file("1,1.5,1\n\n2,x,0\n");
            FormatException ex = Assert.Throws<FormatException>(() => new FormMain().open(path));
            Assert.Contains("Line 3", ex.Message);
            Assert.False(File.Exists(Path.ChangeExtension(path, ".log")));
            // Group 3 is rejected, because only groups 1 and 2 are accepted.
            ex = Assert.Throws<FormatException>(() => FormMain.readdata(file("1,1.5,1\n3,2.0,0\n")));
            Assert.Contains("Line 2", ex.Message);
        }
    }
}
