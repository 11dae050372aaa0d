using cmmn;
using Xunit;

namespace AnalDetect2.Tests
{
    /// <summary>
    /// The rules the analysis rests on, against values worked out by hand.
    /// </summary>
    public class ModelTests
    {
        [Fact]
        public unsafe void SmoothedRateWeighsDetectionsByTheKernel()
        {
            Rec* r = stackalloc Rec[2];
            r[0].t = 0.0; r[0].d = 1.0;
            r[1].t = 1.0; r[1].d = 0.0;
            // Weights 1 and exp(-0.5): 1 / (1 + exp(-0.5)).
            Assert.Equal(0.6224593312, Module1.nm(0.0, r, 2, 1.0), 9);
            // Far from every record no weight is left.
            Assert.Equal(0.0, Module1.nm(100.0, r, 2, 0.2));
        }

        [Fact]
        public void StepFactorScalesTheRateAndKeepsAFloor()
        {
            Assert.Equal(2.0, Module1.nh(0.6), 12);
            Assert.Equal(0.1, Module1.nh(0.0), 12);
        }

        [Fact]
        public unsafe void LogLikelihoodMirrorsTheFloorOfGroupTwo()
        {
            Rec* r1 = stackalloc Rec[2];
            Rec* r2 = stackalloc Rec[1];
            r1[0].t = 3.0; r1[0].d = 1.0;
            r1[1].t = 1.0; r1[1].d = 0.0;
            r2[0].t = 3.0; r2[0].d = 0.0;
            using (MCMC m = new MCMC())
            {
                m.Init(1, 1, 0, r1, 2, r2, 1);
                // ln(0.3 + 0.7q(3)) + ln(1 - 0.3 - 0.7q(1)) + ln(1 - 0.7 - 0.3q(3)),
                // q(t) = 1 - exp(-(t / 2)^2).
                Assert.Equal(-4.1372906538, m.LogL(0.3, 2.0, 2.0), 9);
            }
        }

        [Fact]
        public unsafe void ChainRejectsProposalsOutsideTheParameterSpace()
        {
            // Detections only: the likelihood grows past p = 1 and with b < 0, so only the
            // bounds keep the chain inside p in (0, 1), a > 0, b > 0.
            Rec* r1 = stackalloc Rec[2];
            r1[0].t = 3.0; r1[0].d = 1.0;
            r1[1].t = 1.0; r1[1].d = 1.0;
            using (MCMC m = new MCMC())
            {
                m.Init(300, 1, 0, r1, 2, null, 0);
                m.p0 = 0.5; m.a0 = 0.1; m.b0 = 0.1;
                m.sd_p = 5.0; m.sd_a = 5.0; m.sd_b = 5.0;
                m.do_mcmc();
                for (int i = 0; i <= m.NSimu; i++)
                {
                    Assert.True(m.p[i] > 0.0 && m.p[i] < 1.0 && m.a[i] > 0.0 && m.b[i] > 0.0);
                }
                Assert.InRange(m.acpt_p, 1, m.NSimu - 1);
                Assert.InRange(m.acpt_b, 1, m.NSimu - 1);
            }
        }
    }
}
