/*
 * A progress window: one rich text box that collects the lines passed to AddMessage, used by each
 * sampler chain to report its progress.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace AnalDetect2
{
    public class DispMessage : System.Windows.Forms.Form
    {
        private System.Windows.Forms.RichTextBox richTextBox1;
        private System.ComponentModel.Container components = null;

        public DispMessage()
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
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // richTextBox1
            // 
            this.richTextBox1.Location = new System.Drawing.Point(23, 24);
            this.richTextBox1.Name = "richTextBox1";
            this.richTextBox1.Size = new System.Drawing.Size(237, 210);
            this.richTextBox1.TabIndex = 0;
            this.richTextBox1.Text = "";
            // 
            // DispMessage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.richTextBox1);
            this.Name = "DispMessage";
            this.Text = "DispMessage";
            this.ResumeLayout(false);
        }

        public void ClearMessage()
        {
            this.richTextBox1.Clear();
        }
        public void AddMessage(string s)
        {
            // Once the box holds more than 100000 lines it is emptied before the next line is
            // appended, so the log cannot grow without bound.
            if (richTextBox1.Lines.Length > 100000) ClearMessage();
            this.richTextBox1.AppendText(s + "\n");
            // Update and DoEvents repaint at once, so new lines appear while the caller is still
            // busy.
            this.Update();
            Application.DoEvents();
        }

    }
}
