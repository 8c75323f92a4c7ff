/*
 * Each public setter passes a fixed table name and a DataTable to Insert, which opens its own
 * connection from the VLOG connection string for that call. Insert builds one parameterised INSERT
 * from MANDANT plus the DataTable's column names, then runs that one command once per row,
 * changing only the parameter values.
 */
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

                // The command text starts empty because it can only be built after the columns
                // have been walked.
                FbCommand otCommand = new FbCommand(string.Empty, otConnection);
                string szColumns = "MANDANT";
                string szValues = "@MANDANT";
                // MANDANT is bound once, outside the row loop, so every row gets the same company
                // value.
                otCommand.Parameters.AddWithValue("@MANDANT", szMANDANT);

                foreach (DataColumn otColumn in otTable.Columns)
                {
                    szColumns += ", " + otColumn.ColumnName;
                    szValues += ", @" + otColumn.ColumnName;
                    // The null is only a placeholder; the row loop overwrites every value before
                    // each execute.
                    otCommand.Parameters.AddWithValue("@" + otColumn.ColumnName, null);
                }

                // With columns A and B and table ZWKOPF, this gives INSERT INTO ZWKOPF (MANDANT,
                // A, B) VALUES (@MANDANT, @A, @B).
                otCommand.CommandText = "INSERT INTO " + szTable + " (" + szColumns + ") VALUES (" + szValues + ")";

                // An empty table still opens the connection but runs no statement; a failing row
                // throws out of the loop, so the rows after it are not written.
                foreach (DataRow otRow in otTable.Rows)
                {
                    foreach (DataColumn otColumn in otTable.Columns)
                        otCommand.Parameters["@" + otColumn.ColumnName].Value = otRow[otColumn];

                    otCommand.ExecuteNonQuery();
                }
            }
        }
    }
}
