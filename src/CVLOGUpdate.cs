using FirebirdSql.Data.FirebirdClient;
using System.Configuration;
using System.Data;

namespace GARRAVIA.CS.VLOG.SST.GDI
{
    class CVLOGUpdate
    {
        public void SetZW_Zoll_Details(DataTable otTable, string szMANDANT)
        {
            Insert("ZW_ZOLL_DETAILS", otTable, szMANDANT);
        }

        public void SetZWKopf(DataTable otTable, string szMANDANT)
        {
            Insert("ZWKOPF", otTable, szMANDANT);
        }

        public void SetZW_Zoll_Kopf(DataTable otTable, string szMANDANT)
        {
            Insert("ZW_ZOLL_KOPF", otTable, szMANDANT);
        }

        // Every row goes into the VisualLog table, each column to the column of the same name,
        // MANDANT set to the company; a failure throws to the caller.
        private void Insert(string szTable, DataTable otTable, string szMANDANT)
        {
            using (FbConnection otConnection = new FbConnection(ConfigurationManager.ConnectionStrings["VLOG"].ConnectionString))
            {
                otConnection.Open();

                foreach (DataRow otRow in otTable.Rows)
                {
                    FbCommand otCommand = new FbCommand(string.Empty, otConnection);
                    string szColumns = "MANDANT";
                    string szValues = "@MANDANT";
                    otCommand.Parameters.AddWithValue("@MANDANT", szMANDANT);

                    foreach (DataColumn otColumn in otTable.Columns)
                    {
                        szColumns += ", " + otColumn.ColumnName;
                        szValues += ", @" + otColumn.ColumnName;
                        otCommand.Parameters.AddWithValue("@" + otColumn.ColumnName, otRow[otColumn]);
                    }

                    otCommand.CommandText = "INSERT INTO " + szTable + " (" + szColumns + ") VALUES (" + szValues + ")";
                    otCommand.ExecuteNonQuery();
                }
            }
        }
    }
}
