/*
 * Estimates three parameters p, a and b by running sampler chains on four threads at once, then
 * charts the results. ShowMe draws the reference chart and runs five short burn-in rounds. Each
 * round restarts from the previous round's means and rescales the proposal steps. ShowMe then runs
 * one long round, copies its pooled draws into Module1's arrays hk, hj, hi and hh, and enables the
 * parameter buttons. Each parameter button plots the density of its draws and stores their mean in
 * Module1. Once all three are done, PFs draws the fitted curves over the reference chart. Tuning
 * values and results go to fout, which must be open before ShowMe runs.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using cmmn;

namespace AnalDetect2
{
    public partial class FormDrawing : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Button buttonP;
        private System.Windows.Forms.Button buttonPFs;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonClose;
        private System.Windows.Forms.SaveFileDialog saveFileDialog2;
        private System.Windows.Forms.Button buttonA;
        private System.Windows.Forms.Button buttonB;		
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Form closed together with this one by the Close button.
        /// </summary>
        public Form pf=null;
        /// <summary>
        /// Plot frame in pixels, set by ShowMe: (x0, y0) is the lower-left corner and (x1, y1) the
        /// upper-right, so y0 &gt; y1 because screen y grows downward.
        /// </summary>
        public int pw,ph,x0,y0,x1,y1;
        public StreamWriter fout;

        /// <summary>
        /// Set to 1 by param for p, a and b and reset to 0 by ShowMe; PFs is enabled only while all
        /// three are 1.
        /// </summary>
        public int ck_p,ck_a,ck_b;
        /// <summary>
        /// Scale of the density chart, set by param before xpos_d and ypos_d use it.
        /// </summary>
        private double maxV_p, max_prob;

        public FormDrawing()
        {
            InitializeComponent();
        }
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        private void InitializeComponent()
        {
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.buttonP = new System.Windows.Forms.Button();
            this.buttonPFs = new System.Windows.Forms.Button();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.saveFileDialog2 = new System.Windows.Forms.SaveFileDialog();
            this.buttonA = new System.Windows.Forms.Button();
            this.buttonB = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Location = new System.Drawing.Point(128, 147);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 50);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // buttonP
            // 
            this.buttonP.Enabled = false;
            this.buttonP.Location = new System.Drawing.Point(0, 0);
            this.buttonP.Name = "buttonP";
            this.buttonP.Size = new System.Drawing.Size(75, 23);
            this.buttonP.TabIndex = 1;
            this.buttonP.Text = "Param_p";
            this.buttonP.UseVisualStyleBackColor = true;
            this.buttonP.Click += new System.EventHandler(this.buttonP_Click);
            // 
            // buttonPFs
            // 
            this.buttonPFs.Enabled = false;
            this.buttonPFs.Location = new System.Drawing.Point(0, 87);
            this.buttonPFs.Name = "buttonPFs";
            this.buttonPFs.Size = new System.Drawing.Size(75, 23);
            this.buttonPFs.TabIndex = 2;
            this.buttonPFs.Text = "PFs";
            this.buttonPFs.UseVisualStyleBackColor = true;
            this.buttonPFs.Click += new System.EventHandler(this.buttonPFs_Click);
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(0, 129);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(75, 23);
            this.buttonSave.TabIndex = 3;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(0, 174);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 4;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // buttonA
            // 
            this.buttonA.Enabled = false;
            this.buttonA.Location = new System.Drawing.Point(0, 29);
            this.buttonA.Name = "buttonA";
            this.buttonA.Size = new System.Drawing.Size(75, 23);
            this.buttonA.TabIndex = 5;
            this.buttonA.Text = "Param_a";
            this.buttonA.UseVisualStyleBackColor = true;
            this.buttonA.Click += new System.EventHandler(this.buttonA_Click);
            // 
            // buttonB
            // 
            this.buttonB.Enabled = false;
            this.buttonB.Location = new System.Drawing.Point(0, 58);
            this.buttonB.Name = "buttonB";
            this.buttonB.Size = new System.Drawing.Size(75, 23);
            this.buttonB.TabIndex = 6;
            this.buttonB.Text = "Param_b";
            this.buttonB.UseVisualStyleBackColor = true;
            this.buttonB.Click += new System.EventHandler(this.buttonB_Click);
            // 
            // FormDrawing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.buttonB);
            this.Controls.Add(this.buttonA);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonPFs);
            this.Controls.Add(this.buttonP);
            this.Controls.Add(this.pictureBox1);
            this.Name = "FormDrawing";
            this.Text = "FormDrawing";
            ((System.ComponentModel.ISupportInitialize) (this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            Close();
            pf.Close();
        }

        /// <summary>
        /// Maps x from 0..10 onto x0..x1; with pw = 1000, x0 = 100 and x1 = 900, so xpos(5) = 100 +
        /// 800·5/10 = 500.
        /// </summary>
        private int xpos(double x)
        {
            int xp;
            double v;
            int cutoff = 10;
            v = x0 + (x1 - x0) * x / cutoff;
            xp = (int)v;
            return xp;
        }
        /// <summary>
        /// Maps y from 0..1 upward onto y0..y1; with ph = 500, y0 = 425 and y1 = 50, so ypos(0.5) =
        /// 425 − 375·0.5 = 237.5, truncated to 237.
        /// </summary>
        private int ypos(double y)
        {
            int yp;
            int cutoff = 1;
            double v;
            v = y0 - (y0 - y1) * y / cutoff;
            yp = (int)v;
            return yp;
        }
        public unsafe void ShowMe()
        {
            int i, j;
            System.Threading.ThreadStart[] Tsd = null;
            MCMC[] Atm = null;
            System.Threading.Thread[] Atrd = null;
            System.Threading.ThreadStart[] ATsd = null;
            int k;
            double av = 0.0, an = 0.0, ab = 0.0;
            double k1, k2, k3;

            WindowState = FormWindowState.Maximized;

            pictureBox1.Left = buttonClose.Width;
            pictureBox1.Top = 0;
            pictureBox1.Width = ClientSize.Width - buttonClose.Width;
            pictureBox1.Height = ClientSize.Height;
            pw = pictureBox1.Width; ph = pictureBox1.Height;
            x0 = (int)(pw * 0.10); y0 = (int)(ph * 0.85);
            x1 = (int)(pw * 0.90); y1 = (int)(ph * 0.10);
            // Leaves the reference chart in pictureBox1.Image; only the Graphics used to draw it
            // is disposed.
            reference().Dispose();

            /////  Burn-in Step  /////
            int MCMC1 = 1000;
            // Number of chains per round, each run on its own thread.
            int ncpu1 = 4;
            // Start values and proposal widths for the first burn-in round; later rounds replace
            // them.
            double p0 = 0.5, a0 = 0.1, b0 = 0.1;
            double dVP = 0.1, dVA = 0.1, dVB = 0.1;
            for (j = 0; j < 5; j++ )
            {
                Tsd = new System.Threading.ThreadStart[ncpu1];
                Atm = new MCMC[ncpu1];
                for (i = 0; i < ncpu1; i++)
                {
                    Atm[i] = new MCMC();
                    // Init receives i as the chain id, which seeds the chain's random state.
                    // mcmc_id is then overwritten with the round number for the progress messages,
                    // so chain i reuses the same seed in every round.
                    Atm[i].Init(MCMC1,ncpu1,i,Module1.hm,Module1.ho,Module1.hl,Module1.hn);
                    Atm[i].mcmc_id = j;
                    Atm[i].p0 = p0; Atm[i].a0 = a0; Atm[i].b0 = b0;
                    Atm[i].sd_p = dVP; Atm[i].sd_a = dVA; Atm[i].sd_b = dVB;
                    Tsd[i] = new System.Threading.ThreadStart(Atm[i].do_mcmc);
                }
                Atrd = new System.Threading.Thread[ncpu1];
                for (i = 0; i < ncpu1; i++) { Atrd[i] = new System.Threading.Thread(Tsd[i]); Atrd[i].Start(); }
                // All four threads must finish before their counters and draws are read.
                for (i = 0; i < ncpu1; i++) { Atrd[i].Join(); }
                av = 0.0; an = 0.0; ab = 0.0;
                for (i = 0; i < ncpu1; i++)
                {
                    av += Atm[i].acpt_p; an += Atm[i].acpt_a; ab += Atm[i].acpt_b;
                }
                // Acceptance rate over all proposals of the round; for example, 2200 accepted out
                // of 1000·4 gives 0.55.
                av /= MCMC1 * ncpu1; an /= MCMC1 * ncpu1; ab /= MCMC1 * ncpu1;
                fout.WriteLine();
                fout.WriteLine("acpt_p = " + av);
                fout.WriteLine("acpt_a = " + an);
                fout.WriteLine("acpt_b = " + ab);
                // Each proposal width is multiplied by Module1.nh of its rate before the next
                // round.
                dVP *= Module1.nh(av);
                dVA *= Module1.nh(an);
                dVB *= Module1.nh(ab);
                fout.WriteLine();
                fout.WriteLine("temp_sd_p = " + dVP);
                fout.WriteLine("temp_sd_a = " + dVA);
                fout.WriteLine("temp_sd_b = " + dVB);
                double ap = 0.0, aA = 0.0, aB = 0.0;
                for (k = 0; k < ncpu1; k++)
                {
                    // Starts at 1 because index 0 holds the start value, not a draw; the means of
                    // these 4000 draws become the next round's start.
                    for (i = 1; i <= MCMC1; i++)
                    {
                        ap += Atm[k].p[i]; aA += Atm[k].a[i]; aB += Atm[k].b[i];
                    }
                }
                p0 = ap / (MCMC1 * ncpu1); a0 = aA / (MCMC1 * ncpu1); b0 = aB / (MCMC1 * ncpu1);
                fout.WriteLine();
                fout.WriteLine("temp_p = " + p0);
                fout.WriteLine("temp_a = " + a0);
                fout.WriteLine("temp_b = " + b0);
                // Frees each chain's unmanaged arrays, only after the means have been taken.
                for (k = 0; k < ncpu1; k++) Atm[k].Dispose();
                Atm = null;
                for (k = 0; k < ncpu1; k++) Atrd[k] = null;
                Tsd = null;
            }

            fout.WriteLine();
            fout.WriteLine("Main Step of MCMC...");
            // The main run: 10000 steps per chain from the burn-in means with the tuned widths.
            int MCMC2 = 10000;
            ATsd = new System.Threading.ThreadStart[ncpu1];
            Atm = new MCMC[ncpu1];
            for (i = 0; i < ncpu1; i++)
            {
                Atm[i] = new MCMC();
                Atm[i].Init(MCMC2,ncpu1,i,Module1.hm,Module1.ho,Module1.hl,Module1.hn);
                Atm[i].mcmc_id = 999;
                Atm[i].p0 = p0; Atm[i].a0 = a0; Atm[i].b0 = b0;
                Atm[i].sd_p = dVP; Atm[i].sd_a = dVA; Atm[i].sd_b = dVB;
                ATsd[i] = new System.Threading.ThreadStart(Atm[i].do_mcmc);
            }
            Atrd = new System.Threading.Thread[ncpu1];
            for (i = 0; i < ncpu1; i++) { Atrd[i] = new System.Threading.Thread(ATsd[i]); Atrd[i].Start(); }
            for (i = 0; i < ncpu1; i++) { Atrd[i].Join(); }
            k1 = 0.0; k2 = 0.0; k3 = 0.0;
            for (k = 0; k < ncpu1; k++)
            {
                k1 += Atm[k].acpt_p;
                k2 += Atm[k].acpt_a;
                k3 += Atm[k].acpt_b;
            }
            k1 /= MCMC2 * ncpu1;
            k2 /= MCMC2 * ncpu1;
            k3 /= MCMC2 * ncpu1;
            fout.WriteLine();
            fout.WriteLine("acpt_p = " + k1);
            fout.WriteLine("acpt_a = " + k2);
            fout.WriteLine("acpt_b = " + k3);
            dVP *= Module1.nh(k1);
            dVA *= Module1.nh(k2);
            dVB *= Module1.nh(k3);
            fout.WriteLine();
            fout.WriteLine("temp_sd_p = " + dVP);
            fout.WriteLine("temp_sd_a = " + dVA);
            fout.WriteLine("temp_sd_b = " + dVB);
            av = 0.0; an = 0.0; ab = 0.0;
            for (k = 0; k < ncpu1; k++)
            {
                for (i = 1; i <= MCMC2; i++)
                {
                    av += Atm[k].p[i]; an += Atm[k].a[i]; ab += Atm[k].b[i];
                }
            }
            p0 = av / (MCMC2 * ncpu1); a0 = an / (MCMC2 * ncpu1); b0 = ab / (MCMC2 * ncpu1);
            fout.WriteLine();
            fout.WriteLine("temp_p = " + p0);
            fout.WriteLine("temp_a = " + a0);
            fout.WriteLine("temp_b = " + b0);
            // Four pooled arrays of MCMC2·ncpu1 = 40000 doubles each, kept in Module1 for the
            // buttons.
            Module1.hk = (double*)Module1.@new((uint)(MCMC2 * ncpu1 * sizeof(double)));
            Module1.hj = (double*)Module1.@new((uint)(MCMC2 * ncpu1 * sizeof(double)));
            Module1.hi = (double*)Module1.@new((uint)(MCMC2 * ncpu1 * sizeof(double)));
            Module1.hh = (double*)Module1.@new((uint)(MCMC2 * ncpu1 * sizeof(double)));
            double LOG2 = Math.Log(2.0);
            for (k = 0; k < ncpu1; k++)
            {
                for (i = 0; i < MCMC2; i++)
                {
                    // Chain k's draw i+1 goes to index i + k·MCMC2, so the chains lie end to end;
                    // chain 2's first draw lands at 20000.
                    Module1.hk[i+k*MCMC2] = Atm[k].p[i+1];
                    Module1.hj[i+k*MCMC2] = Atm[k].a[i+1];
                    Module1.hi[i+k*MCMC2] = Atm[k].b[i+1];
                    // hh = a·(ln 2)^(1/b), the x where 1 − exp(−(x/a)^b) = 0.5; for a = 2 and b =
                    // 1 this gives 1.386.
                    Module1.hh[i+k*MCMC2] = Module1.hj[i+k*MCMC2] * Math.Pow(LOG2, 1.0 / Module1.hi[i+k*MCMC2]);
                }
            }
            // Count of pooled draws, the length used by param and buttonPFs.
            Module1.hg = ncpu1 * MCMC2;
            for (k = 0; k < ncpu1; k++) Atm[k].Dispose();
            Atm = null;
            for (k = 0; k < ncpu1; k++) Atrd[k] = null;
            ATsd = null;

            ////////////

            buttonP.Enabled = true;
            buttonA.Enabled = true;
            buttonB.Enabled = true;
            // PFs stays disabled until all three parameters have been plotted from this run.
            ck_b = 0; ck_a = 0; ck_p = 0;
        }

        /// <summary>
        /// A fresh white chart in pictureBox1 with the frame x0, y0, x1, y1 set by ShowMe.
        /// </summary>
        private Graphics chart()
        {
            // Each call replaces pictureBox1.Image with a new bitmap; the caller owns the returned
            // Graphics and must dispose it.
            Graphics g = null;
            Pen cap = null;
            pictureBox1.Image = new Bitmap(pw, ph);
            Brush wb = new SolidBrush(Color.White);
            g = Graphics.FromImage(pictureBox1.Image);
            g.FillRectangle(wb, 0, 0, pw, ph);
            cap = new Pen(Color.Black, 2);
            g.DrawRectangle(cap, x0, y1, x1 - x0, (y0 - y1));
            wb.Dispose(); cap.Dispose();
            return g;
        }
        /// <summary>
        /// The reference chart: the frame with its ticks and the smoothed detection rates of
        /// group 1 (blue) and group 2 (green). Returns its Graphics.
        /// </summary>
        private unsafe Graphics reference()
        {
            int i;
            Graphics g = chart();
            Pen cap = null, blue = null, green = null;
            cap = new Pen(Color.Black, 2);
            // Eleven ticks at x = 0..10 hang just below the axis; short marks left of the frame at
            // y = 0 and 1 and a full-width line at y = 0.5.
            for (i = 0; i <= 10; i++) g.DrawLine(cap, xpos(i), ypos(0.0), xpos(i), ypos(-0.02));
            g.DrawLine(cap, xpos(0.0), ypos(0.00), xpos(-0.07), ypos(0.00));
            g.DrawLine(cap, xpos(-0.07), ypos(0.5), xpos(10.0), ypos(0.5));
            g.DrawLine(cap, xpos(0.0), ypos(1.0), xpos(-0.07), ypos(1.00));
            blue = new Pen(Color.Blue, 3);
            // Each curve runs from x = 1.00 to 10.00 in 900 segments of 0.01, from Module1.nm with
            // the pair hm, ho for blue and hl, hn for green.
            for (i = 100; i < 1000; i++)
            {
                double v0 = Module1.nm(i / 100.0, Module1.hm, Module1.ho, 0.2);
                double v1 = Module1.nm((i + 1) / 100.0, Module1.hm, Module1.ho, 0.2);
                g.DrawLine(blue, xpos(i / 100.0), ypos(v0), xpos((i + 1) / 100.0), ypos(v1));
            }
            green = new Pen(Color.Green, 3);
            for (i = 100; i < 1000; i++)
            {
                double v0 = Module1.nm(i / 100.0, Module1.hl, Module1.hn, 0.2);
                double v1 = Module1.nm((i + 1) / 100.0, Module1.hl, Module1.hn, 0.2);
                g.DrawLine(green, xpos(i / 100.0), ypos(v0), xpos((i + 1) / 100.0), ypos(v1));
            }
            cap.Dispose(); blue.Dispose(); green.Dispose();
            return g;
        }

        private unsafe void buttonP_Click(object sender, System.EventArgs e)
        {
            // The mean is stored in Module1.hf, which PF1 and PF2 read.
            Module1.hf = param(Module1.hk, "p", ref ck_p);
        }
        private unsafe void buttonA_Click(object sender, System.EventArgs e)
        {
            Module1.he = param(Module1.hj, "a", ref ck_a);
        }
        private unsafe void buttonB_Click(object sender, System.EventArgs e)
        {
            Module1.hd = param(Module1.hi, "b", ref ck_b);
        }
        /// <summary>
        /// Draws the kernel density of the hg pooled draws in data on a fresh chart, over x from 0
        /// to the largest draw, with Silverman's bandwidth 1.06 · sd · n^(-1/5). Returns the
        /// draws' mean, writes it to fout as "name = mean" and sets ck to 1; PFs turns on once
        /// all three parameters are done.
        /// </summary>
        private unsafe double param(double* data, string name, ref int ck)
        {
            // m is the number of grid intervals, giving m + 1 = 201 evaluation points.
            int i, n = Module1.hg, m = 200;
            double mean = 0.0, ss = 0.0;
            double[] v = new double[m + 1];
            // The maximum starts from the first draw, so it holds even when every draw is
            // negative.
            maxV_p = data[0];
            for (i = 0; i < n; i++) { mean += data[i]; maxV_p = Math.Max(maxV_p, data[i]); }
            mean /= n;
            for (i = 0; i < n; i++) ss += Module1.nq(data[i] - mean);
            double h = 1.06 * Math.Sqrt(ss / (n - 1)) * Math.Pow(n, -0.2);
            max_prob = 0.0;
            // Evaluates at 0, max/200, …, max; for a largest draw of 3 the step is 0.015. The peak
            // is kept in max_prob for ypos_d.
            for (i = 0; i <= m; i++)
            {
                v[i] = est_density(maxV_p * i / m, data, n, h);
                max_prob = Math.Max(max_prob, v[i]);
            }
            Graphics g = chart();
            Pen blue = new Pen(Color.Blue, 2);
            for (i = 0; i < m; i++)
                g.DrawLine(blue, xpos_d(maxV_p * i / m), ypos_d(v[i]), xpos_d(maxV_p * (i + 1) / m), ypos_d(v[i + 1]));
            blue.Dispose(); g.Dispose();
            pictureBox1.Refresh();
            fout.WriteLine(name + " = " + mean);
            ck = 1;
            // PFs is re-checked after every parameter so that it turns on with the third one.
            buttonPFs.Enabled = ck_p == 1 && ck_a == 1 && ck_b == 1;
            return mean;
        }
        /// <summary>
        /// The reference chart with the fitted curves over it: PF1 (group 1, blue), PF2 (group 2,
        /// green) and PF0 (red). Writes the mean of hh, where PF0 reaches 0.5, to fout.
        /// </summary>
        private unsafe void buttonPFs_Click(object sender, System.EventArgs e)
        {
            int i;
            Graphics g = reference();
            Pen blue = new Pen(Color.Blue, 1), green = new Pen(Color.Green, 1), red = new Pen(Color.Red, 1);
            for (i = 0; i < 1000; i++)
            {
                double u = i / 100.0, w = (i + 1) / 100.0;
                g.DrawLine(blue, xpos(u), ypos(PF1(u)), xpos(w), ypos(PF1(w)));
                g.DrawLine(green, xpos(u), ypos(PF2(u)), xpos(w), ypos(PF2(w)));
                g.DrawLine(red, xpos(u), ypos(PF0(u)), xpos(w), ypos(PF0(w)));
            }
            blue.Dispose(); green.Dispose(); red.Dispose(); g.Dispose();
            pictureBox1.Refresh();
            // x50 is the mean of the per-draw hh values, not a value computed from the means hf,
            // he and hd.
            double x50 = 0.0;
            for (i = 0; i < Module1.hg; i++) x50 += Module1.hh[i];
            fout.WriteLine("x50 = " + x50 / Module1.hg);
        }

        private void buttonSave_Click(object sender, System.EventArgs e)
        {
            saveFileDialog2.Filter = "BMP file (*.bmp)|*.bmp";
            saveFileDialog2.FileName = "*.bmp";
            if (saveFileDialog2.ShowDialog() == DialogResult.Cancel)
            {
                return;
            }
            else
            {
                // The format follows the typed extension: .png, .jpg, .jpeg and .gif get their own
                // format, and any other name is saved as BMP.
                string ext = Path.GetExtension(saveFileDialog2.FileName).ToLowerInvariant();
                ImageFormat fmt = ImageFormat.Bmp;
                if (ext == ".png") fmt = ImageFormat.Png;
                else if (ext == ".jpg" || ext == ".jpeg") fmt = ImageFormat.Jpeg;
                else if (ext == ".gif") fmt = ImageFormat.Gif;
                pictureBox1.Image.Save(saveFileDialog2.FileName, fmt);
                MessageBox.Show(saveFileDialog2.FileName + " was saved.");
            }
        }

        private double p_kernel(double x, double sd)
        {
            return Math.Exp(-0.5 * Module1.nq(x / sd));
        }
        /// <summary>
        /// Sums the kernel at x minus each draw with width scl and divides by n·scl·√(2π). Each
        /// call visits all n draws, so one param call makes 201·40000 = 8,040,400 kernel calls.
        /// </summary>
        private unsafe double est_density(double x, double* data, int n, double scl)
        {
            double v = 0.0;
            for (int i = 0; i < n; i++) v += p_kernel(x - data[i], scl);
            return v / (n * scl * Math.Sqrt(2.0 * Math.PI));
        }
        /// <summary>
        /// Maps 0..maxV_p onto x0..x1, so the largest draw sits at the right edge.
        /// </summary>
        private int xpos_d(double x)
        {
            int xp;
            double v;
            double cutoff = maxV_p;
            v = x0 + (x1 - x0) * x / cutoff;
            xp = (int)v;
            return xp;
        }
        /// <summary>
        /// The density peak reaches 90% of the frame height; with y0 = 425 and y1 = 50,
        /// ypos_d(max_prob) = 425 − 0.9·375 = 87.5, truncated to 87.
        /// </summary>
        private int ypos_d(double y)
        {
            int yp;
            double cutoff = max_prob;
            double v;
            v = y0 - 0.9 * (y0 - y1) * y / cutoff;
            yp = (int)v;
            return yp;
        }
        /// <summary>
        /// For hd &gt; 0, starts at hf when x = 0 and rises toward 1; at x = he it equals hf + (1 −
        /// hf)(1 − e^−1).
        /// </summary>
        private double PF1(double x)
        {
            return Module1.hf + (1.0 - Module1.hf) * (1.0 - Math.Exp(-Math.Pow(x / Module1.he, Module1.hd)));
        }
        /// <summary>
        /// Same rise as PF1 but from 1 − hf, matching how LogL treats group 2.
        /// </summary>
        private double PF2(double x)
        {
            double sec_p = 1.0 - Module1.hf;
            return sec_p + (1.0 - sec_p) * (1.0 - Math.Exp(-Math.Pow(x / Module1.he, Module1.hd)));
        }
        /// <summary>
        /// At x = he the exponent is 1, so the value is 1 − e^−1 ≈ 0.632 for any hd.
        /// </summary>
        private double PF0(double x)
        {
            return 1.0 - Math.Exp(-Math.Pow(x / Module1.he, Module1.hd));
        }
    }
}
