/*
 * Builds a three-column name/value/target table of fixed setting names and binds it to a grid
 * passed in from outside, so the grid shows the rows of this table. DataGridView_init has to run
 * before the table has any columns or rows. A second call on the same instance throws, because
 * DataTable rejects a column name that already exists.
 */
using System.Windows.Forms;

namespace CALDARIA
{
    public class DataView
    {
        public DataGridView DataGridView;
        /// <summary>
        /// Created with the object but empty until DataGridView_init adds columns and rows.
        /// </summary>
        public System.Data.DataTable dataTable = new System.Data.DataTable();
        public void DataGridView_init(DataGridView DataGridView_parent)
        {
            this.DataGridView = DataGridView_parent;
            // Columns added by name only are string columns, so the 0 and -1 passed to Rows.Add
            // below are stored as the text "0" and "-1".
            dataTable.Columns.Add("name");
            dataTable.Columns.Add("value");
            dataTable.Columns.Add("target");
            // Rows appear in the order of these calls, and each starts with value 0 and target -1.
            dataTable.Rows.Add("IMU_ROLL", 0, -1);
            dataTable.Rows.Add("IMU_PITCH", 0, -1);
            dataTable.Rows.Add("KIT_RPITCH", 0, -1);
            dataTable.Rows.Add("IMU_YAW", 0, -1);
            dataTable.Rows.Add("KIT_HIGHT", 0, -1);
            dataTable.Rows.Add("KIT_DISTC", 0, -1);
            dataTable.Rows.Add("KIT_T_HIGHT", 0, -1);
            dataTable.Rows.Add("KIT_T_DISTC", 0, -1);
            dataTable.Rows.Add("T_ROLL", 0, -1);
            dataTable.Rows.Add("T_PITH", 0, -1);
            dataTable.Rows.Add("T_YAW", 0, -1);
            dataTable.Rows.Add("CUR_RIGT", 0, -1);
            dataTable.Rows.Add("CUR_RMAX", 0, -1);
            dataTable.Rows.Add("CUR_RSPD", 0, -1);
            dataTable.Rows.Add("CUR_T_RSP", 0, -1);
            dataTable.Rows.Add("CUR_LEFT", 0, -1);
            dataTable.Rows.Add("CUR_LMAX", 0, -1);
            dataTable.Rows.Add("CUR_LSPD", 0, -1);
            dataTable.Rows.Add("CUR_T_LSP", 0, -1);
            dataTable.Rows.Add("CUR_MIGT", 0, -1);
            dataTable.Rows.Add("CUR_MMAX", 0, -1);
            dataTable.Rows.Add("CUR_MSPD", 0, -1);
            dataTable.Rows.Add("CUR_T_MSP", 0, -1);

            dataTable.Rows.Add("AIR_WIND_YAW", 0, -1);
            dataTable.Rows.Add("AIR_WIND_SPD", 0, -1);
            dataTable.Rows.Add("AIR_WIND_T_SPD", 0, -1);

            dataTable.Rows.Add("GROUND_WIND_YAW", 0, -1);
            dataTable.Rows.Add("GROUND_WIND_SPD", 0, -1);
            dataTable.Rows.Add("GROUND_WIND_T_SPD", 0, -1);

            dataTable.Rows.Add("CALC_TARGET_DISTC", 0, -1);
            // Binding happens only after every row exists. Later edits to dataTable show through
            // the grid, because the grid reads this same table.
            this.DataGridView.DataSource = dataTable;
        }
    }
}
