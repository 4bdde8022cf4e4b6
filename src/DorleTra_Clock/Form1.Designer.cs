namespace HtcClockWidget
{
    using DorleTra_Clock.Properties;

    public partial class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.timer_ClockUpdate = new System.Windows.Forms.Timer();
            this.timer_BacklightCheck = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // timer_ClockUpdate
            // 
            this.timer_ClockUpdate.Interval = 60000;
            this.timer_ClockUpdate.Tick += new System.EventHandler(this.timer_ClockUpdate_Tick);
            // 
            // timer_BacklightCheck
            // 
            this.timer_BacklightCheck.Interval = 500;
            this.timer_BacklightCheck.Tick += new System.EventHandler(this.timer_BacklightCheck_Tick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(131F, 131F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(320, 213);
            this.Name = "Form1";
            this.Text = "DorleTra Clock";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.GotFocus += new System.EventHandler(this.Form1_GotFocus);
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.ResumeLayout(false);

        }
    }
}
