using System;
using System.Runtime.InteropServices;
using cmmn;

namespace AnalDetect2
{
    /// <summary>
    /// The records and results shared by the forms and the chains, and the numeric helpers they
    /// use.
    /// </summary>
    static class Module1
    {
        // Records of group 1 (hm, ho of them) and group 2 (hl, hn of them).
        public static unsafe Rec* hm, hl;
        public static int ho, hn;
        // Pooled draws of p, a, b and a · (ln 2)^(1/b), hg of each.
        public static unsafe double* hk, hj, hi, hh;
        public static int hg;
        // The fitted p, a and b.
        public static double hf, he, hd;

        /// <summary>
        /// Unmanaged memory of the given size in bytes.
        /// </summary>
        public static unsafe void* @new(uint bytes)
        {
            return (void*)Marshal.AllocHGlobal((int)bytes);
        }

        public static double nq(double x) { return x * x; }
        public static double nj(double x) { return Math.Log(x); }
        public static double nk(double x) { return Math.Exp(x); }
        public static double nn(double x, double y) { return Math.Pow(x, y); }

        /// <summary>
        /// A uniform draw in (0, 1) from the KISS generator rn, whose state it advances.
        /// </summary>
        public static unsafe double nv(MyRNKISS.myrn* rn)
        {
            rn->x = 69069u * rn->x + 12345u;
            rn->y ^= rn->y << 13; rn->y ^= rn->y >> 17; rn->y ^= rn->y << 5;
            ulong t = 698769069UL * rn->z + rn->c;
            rn->c = (uint)(t >> 32);
            rn->z = (uint)t;
            return (rn->x + rn->y + rn->z + 0.5) / 4294967296.0;
        }

        /// <summary>
        /// A normal draw with mean m and standard deviation sd (Box-Muller on two uniform draws).
        /// </summary>
        public static unsafe double nx(MyRNKISS.myrn* rn, double m, double sd)
        {
            return m + sd * Math.Sqrt(-2.0 * Math.Log(nv(rn))) * Math.Cos(2.0 * Math.PI * nv(rn));
        }

        /// <summary>
        /// Step-size factor from an acceptance rate: rate / 0.3, so that a rate of 0.3 keeps the
        /// step. It is never below 0.1, so a round with nothing accepted does not set a step to 0.
        /// </summary>
        public static double nh(double rate)
        {
            return Math.Max(rate / 0.3, 0.1);
        }

        /// <summary>
        /// Smoothed detection rate at x: the share of the n records with d == 1.0, each weighted
        /// by the Gaussian kernel exp(-0.5 · ((x - t) / h)²). 0 where no record has weight.
        /// </summary>
        public static unsafe double nm(double x, Rec* rec, int n, double h)
        {
            double w, sw = 0.0, sd = 0.0;
            for (int i = 0; i < n; i++)
            {
                w = Math.Exp(-0.5 * nq((x - rec[i].t) / h));
                sw += w;
                if (rec[i].d == 1.0) sd += w;
            }
            return sw > 0.0 ? sd / sw : 0.0;
        }
    }
}
