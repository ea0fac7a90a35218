/*
 * Declares the annulus form; its constructor only builds its designed controls.
 */
namespace SIXSTICKPRO
{
    public partial class annulus : Form
    {
        public annulus()
        {
            InitializeComponent();
        }
    }
}
