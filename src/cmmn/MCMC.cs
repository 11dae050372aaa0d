/*
 * Runs one chain of a sampler over three parameters p, a and b, scored against two groups of
 * records. Init stores the record pointers and allocates the draw arrays and a random state for
 * the chain. do_mcmc then fills indices 0..NSimu, updating p, a and b in turn and scoring each
 * proposal with LogL. After the thread ends, the caller reads the draws and acceptance counters,
 * then calls Dispose to free the unmanaged memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AnalDetect2;

namespace cmmn
{
    partial class MCMC : IDisposable
    {
        public int mcmc_id;

        public int NSimu;
        public int n1, n2;
        /// <summary>
        /// Each array holds NSimu + 1 values: index 0 is the start and index i + 1 the value after
        /// step i.
        /// </summary>
        public unsafe double* p, a, b;
        public double p0, a0, b0;
        public double sd_p, sd_a, sd_b;
        /// <summary>
        /// Counts of accepted proposals, reset to 0 at the start of do_mcmc.
        /// </summary>
        public int acpt_p;
        public int acpt_a;
        public int acpt_b;
        public unsafe Rec* rec1;
        public unsafe Rec* rec2;
        public unsafe MyRNKISS.myrn* rn;
        // Windows Forms under Mono is not safe from several threads at once, so every chain's
        // progress window is used inside a lock on this one object.
        private static readonly object ui = new object();

        /// <summary>
        /// Keeps the arguments and allocates the NSimu + 1 values of p, a and b and the chain's
        /// random-number state, seeded from id so that the chains draw different streams.
        /// </summary>
        public unsafe void Init(int NSimu, int ncpu, int id, Rec* rec1, int n1, Rec* rec2, int n2)
        {
            this.NSimu = NSimu;
            mcmc_id = id;
            this.rec1 = rec1; this.n1 = n1;
            this.rec2 = rec2; this.n2 = n2;
            p = (double*)Module1.@new((uint)((NSimu + 1) * sizeof(double)));
            a = (double*)Module1.@new((uint)((NSimu + 1) * sizeof(double)));
            b = (double*)Module1.@new((uint)((NSimu + 1) * sizeof(double)));
            rn = (MyRNKISS.myrn*)Module1.@new((uint)sizeof(MyRNKISS.myrn));
            // x, y and z shift by a different multiple of id for each chain, so chain 0 keeps the
            // base seeds; c is the same for all chains.
            rn->x = 123456789u + (uint)id * 2654435761u;
            rn->y = 362436069u + (uint)id * 2246822519u;
            rn->z = 521288629u + (uint)id * 3266489917u;
            rn->c = 7654321u;
        }

        /// <summary>
        /// Frees what Init allocated (the records belong to Module1) and leaves the pointers
        /// null, so that a second call frees nothing.
        /// </summary>
        public unsafe void clear_me()
        {
            Marshal.FreeHGlobal((IntPtr)p); p = null;
            Marshal.FreeHGlobal((IntPtr)a); a = null;
            Marshal.FreeHGlobal((IntPtr)b); b = null;
            Marshal.FreeHGlobal((IntPtr)rn); rn = null;
        }

        /// <summary>
        /// Sums Module1.nj over every record of both groups. A record with d == 1 uses the modelled
        /// value and any other uses its complement. Group 2 uses 1 − p in place of p.
        /// </summary>
        public unsafe double LogL(double p, double a, double b)
        {
            double l = 0.0;
            int i;
            for (int j = 0; j < n1; j++)
            {
                if (rec1[j].d==1.0)
                {
                    l += Module1.nj(p + (1.0 - p) * (1.0 - System.Math.Exp(-Module1.nn(rec1[j].t / a, b))));
                }
                else
                {
                    l += Module1.nj(1.0 - (p + (1.0 - p) * (1.0 - System.Math.Exp(-Module1.nn(rec1[j].t / a, b)))));
                }
            }
            double sec_p = 1.0 - p;
            for (i = 0; i < n2; i++)
            {
                if (rec2[i].d == 1.0)
                {
                    l += Module1.nj(sec_p + (1.0 - sec_p) * (1.0 - System.Math.Exp(-Module1.nn(rec2[i].t / a, b))));
                }
                else
                {
                    l += Module1.nj(1.0 - (sec_p + (1.0 - sec_p) * (1.0 - System.Math.Exp(-Module1.nn(rec2[i].t / a, b)))));
                }
            }
            return l;
        }
        public unsafe void do_mcmc()
        {
            int i;
            double x, r;
            DispMessage dmes = null;
            lock (ui)
            {
                dmes = new DispMessage();
                dmes.Show();
                dmes.AddMessage("MCMC-" + mcmc_id.ToString()+" started.");
            }
            p[0] = p0;
            a[0] = a0;
            b[0] = b0;
            acpt_b = 0;
            acpt_a = 0;
            acpt_p = 0;
            // Each parameter's proposal is scored against the newest values of the other two.
            for (i = 0; i < NSimu; i++)
            {
                // Reports every 2000 steps; for NSimu = 10000 that is steps 0, 2000, …, 8000, five
                // messages.
                if (i % 2000 == 0) lock (ui) dmes.AddMessage("MCMC-" + mcmc_id.ToString()+"   " + i.ToString() + "/" + NSimu.ToString());

                // Update p
                x = Module1.nx(rn, p[i], sd_p);
 
                // r = −1 marks a proposal outside the allowed range: p must lie strictly between 0
                // and 1, and a and b must be positive.
                if (x <= 0 || x >= 1.0) r = -1.0;
                else
                {
                    double ll = LogL(x, a[i], b[i]);
                    double lc = LogL(p[i], a[i], b[i]);
                    r = Module1.nk(ll - lc);
                }
                // On rejection the current value is copied forward, so every index up to NSimu is
                // filled.
                if (Module1.nv(rn) < r) { p[i + 1] = x; acpt_p++; }
                else { p[i + 1] = p[i]; }
                x = Module1.nx(rn, a[i], sd_a);
                if (x <= 0) r = -1.0;
                else
                {
                    // a is scored with the p chosen just before in this step.
                    double lA = LogL(p[i + 1], x, b[i]);
                    double lB = LogL(p[i + 1], a[i], b[i]);
                    r = Module1.nk(lA - lB);
                }
                if (Module1.nv(rn)< r) { a[i + 1] = x; acpt_a++; }
                else { a[i + 1] = a[i]; }
                x = Module1.nx(rn, b[i], sd_b);
                if (x <= 0) r = -1.0;
                else
                {
                    double a1 = LogL(p[i + 1], a[i + 1], x);
                    double a2 = LogL(p[i + 1], a[i + 1], b[i]);
                    r = Module1.nk(a1 - a2);
                }
                if (Module1.nv(rn) < r) { b[i + 1] = x; acpt_b++; }
                else { b[i + 1] = b[i]; }
            }
            // The window is closed under the same lock that guarded its creation.
            lock (ui) dmes.Close();
        }
        private void dispose_me()
        {
            clear_me();
        }

        private void finalize_me()
        {
            clear_me();
        }

        /// <summary>
        /// Both the Dispose and finalizer paths end in clear_me.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing) dispose_me();
            else finalize_me();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~MCMC()
        {
            Dispose(false);
        }
    }
}
