/*
 * A small fixed-size form with one bold label that reads "Processing... Please wait." by default;
 * the string constructor fills in the components first and then replaces that text.
 */
namespace TorviFen
{
    using System;
    using System.Windows.Forms;

    public class Busy : Form
    {
        private System.ComponentModel.IContainer components;
        private Label msg;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.msg = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // msg
            // 
            this.msg.AutoSize = true;
            this.msg.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.msg.Location = new System.Drawing.Point(127, 64);
            this.msg.Name = "msg";
            this.msg.Size = new System.Drawing.Size(154, 13);
            this.msg.TabIndex = 1;
            this.msg.Text = "Processing... Please wait.";
            // 
            // Busy
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(408, 140);
            this.Controls.Add(this.msg);
            this.Name = "Busy";
            this.Text = "ALDENOR System";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        public Busy()
        {
            InitializeComponent();
        }

        public Busy(String msg)
        {
            InitializeComponent();
            this.msg.Text = msg;
        }
    }
}
