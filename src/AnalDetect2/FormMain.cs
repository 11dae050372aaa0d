/*
 * Main window with an Open button that loads a data file and starts the analysis. After a file is
 * picked, readdata splits its comma-separated lines into two groups and copies each into unmanaged
 * arrays held in Module1's static fields, where other code reads them. Only then is a log writer
 * created beside the file and handed, with this form, to a new FormDrawing that is shown. The
 * writer is held in a field until this form closes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using cmmn;

namespace AnalDetect2
{
    public class FormMain : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button buttonOpen;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.ComponentModel.Container components = null;
        private StreamWriter fout;

        /// <summary>
        /// Main window: opens a data file and runs the analysis on it.
        /// </summary>
        public FormMain()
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
            this.buttonOpen = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new System.Drawing.Point(12, 12);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(75, 23);
            this.buttonOpen.TabIndex = 0;
            this.buttonOpen.Text = "Open";
            this.buttonOpen.UseVisualStyleBackColor = true;
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 62);
            this.Controls.Add(this.buttonOpen);
            this.Name = "FormMain";
            this.Text = "AnalDetect2";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            this.ResumeLayout(false);
        }

        private void buttonOpen_Click(object sender, System.EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.Cancel) return;
            try
            {
                // Only a FormatException from a badly formed line becomes a message box.
                open(openFileDialog1.FileName);
            }
            catch (FormatException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Reads the records of path, opens the log beside it (data.csv gives data.log) and runs
        /// the analysis in a new FormDrawing, which it returns. A line that does not read throws
        /// before anything runs.
        /// </summary>
        public FormDrawing open(string path)
        {
            readdata(path);
            fout = new StreamWriter(Path.ChangeExtension(path, ".log"));
            // Each write reaches the log file at once instead of waiting for Close.
            fout.AutoFlush = true;
            FormDrawing fd = new FormDrawing();
            fd.pf = this;
            fd.fout = fout;
            fd.Show();
            fd.ShowMe();
            return fd;
        }

        /// <summary>
        /// Reads one record per non-empty line, "group,t,d" in the invariant culture, group 1 into
        /// Module1.hm/ho and group 2 into Module1.hl/hn. A FormatException names a line that does
        /// not read or whose group is not 1 or 2.
        /// </summary>
        public static unsafe void readdata(string path)
        {
            // Group g goes to index g - 1, so group 1 fills grp[0] and group 2 fills grp[1].
            List<Rec>[] grp = { new List<Rec>(), new List<Rec>() };
            string[] lines = File.ReadAllLines(path);
            for (int i = 0; i < lines.Length; i++)
            {
                // Blank lines are skipped but still counted by i, so an error names the line's
                // true position in the file.
                if (lines[i].Trim() == "") continue;
                string[] w = lines[i].Split(',');
                int g;
                Rec r;
                // The checks stop at the first failure, so r.t and r.d are both set only when the
                // line is accepted. For example, "2, 1.5,1" gives group 2, t 1.5 and d 1, since
                // NumberStyles.Float allows spaces around a number.
                if (w.Length != 3 || !int.TryParse(w[0].Trim(), out g) || g < 1 || g > 2
                    || !double.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out r.t)
                    || !double.TryParse(w[2], NumberStyles.Float, CultureInfo.InvariantCulture, out r.d))
                    throw new FormatException("Line " + (i + 1) + " does not read as group,t,d: " + lines[i]);
                grp[g - 1].Add(r);
            }
            Module1.ho = grp[0].Count;
            Module1.hm = copy(grp[0]);
            Module1.hn = grp[1].Count;
            Module1.hl = copy(grp[1]);
        }

        private static unsafe Rec* copy(List<Rec> list)
        {
            // Each Rec holds two doubles, 16 bytes, so three records take 48 bytes.
            Rec* rec = (Rec*)Module1.@new((uint)(list.Count * sizeof(Rec)));
            for (int i = 0; i < list.Count; i++) rec[i] = list[i];
            return rec;
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // fout stays null if no file was opened.
            if (fout != null) fout.Close();
        }
    }
}
