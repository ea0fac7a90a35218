namespace SIXSTICKPRO
{
    partial class Form1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            SuspendLayout();
            ClientSize = new Size(1000, 640);
            Name = "Form1";
            Text = "SIXSTICKPRO";
            ResumeLayout(false);
        }

        #endregion
    }
}
