namespace SIXSTICKPRO
{
    partial class annulus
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
            ClientSize = new System.Drawing.Size(400, 400);
            Name = "annulus";
            Text = "annulus";
            ResumeLayout(false);
        }

        #endregion
    }
}
