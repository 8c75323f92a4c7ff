/*
 * Copies one voucher from a Firebird database to CVLOGUpdate and then marks it as exported. Main
 * reads nine positional arguments and builds a connection from them. It fills a header table from
 * BELEG and a positions table from BELEGPOS using the same type, kind and number keys. If at least
 * one header row matches, it calls the three CVLOGUpdate setters in the order shown, then sets
 * kzvlog to "5" on the header. Most failures are passed to Log and end the run, and a wrong
 * argument count exits without logging anything.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Data;

namespace GARRAVIA.CS.VLOG.SST.GDI
{
    class Program
    {
        static void Main(string[] args)
        {
            // Registers the code-page encodings so that the WIN1252 charset set on the connection
            // below can be resolved.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            //args[0]  = the Kz-Firma of the actual P21-Client
            //args[1]  = the Belegtyp ('A' / 'E' / 'L') -> in case or Kundenliste 'SI'
            //args[2]  = the Belegart ('AU' / 'AB' / 'RE' / 'GU' / 'RG' / 'WA' / 'GS' / 'WE') - comment line is 'KL'
            //args[3]  = the Belegnr of the voucher that will be taken to VisualLog
            //args[4]  = p21-admin-password
            //args[5]  = p21-user
            //args[6]  = absolute path of the database-file (*.fdb) (localhost)
            //args[7]  = p21-server port
            //args[8]  = p21-server

            CVLOGUpdate otVLG = new CVLOGUpdate();
            string szBELEGTYP;
            string szBELEGART;
            string szMANDANT;
            string szBELEGNR;
            string szP21_ADMIN_PW;
            string szP21_USER;
            string szP21_DB_PATH;
            string szP21_SERVER_PORT;
            string szP21_SERVER;

            szBELEGTYP = string.Empty;
            szBELEGART = string.Empty;
            szMANDANT = string.Empty;
            szBELEGNR = string.Empty;
            szP21_ADMIN_PW = string.Empty;
            szP21_USER = string.Empty;
            szP21_DB_PATH = string.Empty;
            szP21_SERVER_PORT = string.Empty;
            szP21_SERVER = string.Empty;

            try
            {
                // Only an argument count of exactly nine proceeds, and the values are taken purely
                // by position, so a reordered call feeds the wrong fields without any error.
                if (args.Length == 9)
                {
                    szMANDANT = args[0];
                    szBELEGTYP = args[1];
                    szBELEGART = args[2];
                    szBELEGNR = args[3];
                    szP21_ADMIN_PW = args[4];
                    szP21_USER = args[5];
                    szP21_DB_PATH = args[6];
                    szP21_SERVER_PORT = args[7];
                    szP21_SERVER = args[8];
                }
                else
                    return;
            }
            catch (Exception ex)
            {
                Log(ex);
                return;
            }

            //Firebird-Connection-String
            FbConnectionStringBuilder _cp = new FbConnectionStringBuilder();
            _cp.DataSource = szP21_SERVER;
            _cp.Database = szP21_DB_PATH;
            _cp.UserID = szP21_USER;
            _cp.Password = szP21_ADMIN_PW;
            
            try
            {
                // A non-numeric port such as "abc" throws here, gets logged, and leaves the
                // builder's default port in place, and the run continues.
                _cp.Port = Convert.ToInt32(szP21_SERVER_PORT);
            }
            catch (Exception ex)
            {
                Log(ex);
            }

            _cp.Charset = "WIN1252";            //CharSet
            _cp.ServerType = FbServerType.Default;    //Embedded or Default

            FbConnection MyConnection = new FbConnection(_cp.ToString());

            DataTable ZwKopf = new DataTable("BELEG");
            DataTable ZwDetails = new DataTable("BELEGPOS");

            try
            {
                //Connect to p21
                MyConnection.Open();

                // Both queries filter on the same three keys, so the header and its positions
                // belong to one voucher, and the number is bound as the string it arrived as.
                FbDataAdapter daZwKopf = new FbDataAdapter("SELECT * FROM BELEG a WHERE a.BELEGTYP = @BELEGTYP AND a.BELEGART = @BELEGART AND a.BELEGNR = @BELEGNR", MyConnection);
                daZwKopf.SelectCommand.Parameters.AddWithValue("@BELEGTYP", szBELEGTYP);
                daZwKopf.SelectCommand.Parameters.AddWithValue("@BELEGART", szBELEGART);
                daZwKopf.SelectCommand.Parameters.AddWithValue("@BELEGNR", szBELEGNR);
                FbDataAdapter daZwDetails = new FbDataAdapter("SELECT * FROM BELEGPOS a WHERE a.BELEGTYP = @BELEGTYP AND a.BELEGART = @BELEGART AND a.BELEGNR = @BELEGNR", MyConnection);
                daZwDetails.SelectCommand.Parameters.AddWithValue("@BELEGTYP", szBELEGTYP);
                daZwDetails.SelectCommand.Parameters.AddWithValue("@BELEGART", szBELEGART);
                daZwDetails.SelectCommand.Parameters.AddWithValue("@BELEGNR", szBELEGNR);

                // If opening or either fill throws, the catch closes the connection and returns,
                // so nothing is handed to CVLOGUpdate and no flag is written.
                daZwKopf.Fill(ZwKopf);
                daZwKopf.Dispose();

                daZwDetails.Fill(ZwDetails);
                daZwDetails.Dispose();
            }
            catch (Exception ex)
            {
                Log(ex);
                MyConnection.Close();
                return;
            }

            if (ZwKopf != null)
            {
                // No matching header row means the voucher was not found, so the connection is
                // only closed, even if position rows were read.
                if (ZwKopf.Rows.Count >= 1)
                {
                    try
                    {
                        //Start VLOG Interface
                        otVLG.SetZW_Zoll_Details(ZwDetails, szMANDANT);
                        otVLG.SetZWKopf(ZwKopf, szMANDANT);
                        otVLG.SetZW_Zoll_Kopf(ZwKopf, szMANDANT);

                        //Set the export-flag for the VisualLog-Exporter
                        FbCommand myFlagCommand = new FbCommand();
                        // The flag update is reached only when all three setters return without
                        // throwing, so a failed hand-over leaves kzvlog untouched.
                        myFlagCommand.CommandText = "UPDATE BELEG a SET a.kzvlog = @kzvlog WHERE a.BELEGTYP = @BELEGTYP AND a.BELEGART = @BELEGART AND a.BELEGNR = @BELEGNR";

                        myFlagCommand.Connection = MyConnection;
                        myFlagCommand.Parameters.Add("@kzvlog", FbDbType.Char);
                        myFlagCommand.Parameters.Add("@BELEGTYP", FbDbType.Char);
                        myFlagCommand.Parameters.Add("@BELEGART", FbDbType.Char);
                        myFlagCommand.Parameters.Add("@BELEGNR", FbDbType.Integer);

                        myFlagCommand.Parameters["@kzvlog"].Value = "5";
                        myFlagCommand.Parameters["@BELEGTYP"].Value = szBELEGTYP;
                        myFlagCommand.Parameters["@BELEGART"].Value = szBELEGART;
                        // Unlike in the selects, the number is converted to an integer here, so
                        // "1042" binds as 1042, while a non-numeric value throws, is logged, and
                        // the flag is not set.
                        myFlagCommand.Parameters["@BELEGNR"].Value = Convert.ToInt32(szBELEGNR);

                        myFlagCommand.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Log(ex);
                    }
                    finally
                    {
                        // Runs whether the update succeeded or failed, so the connection is closed
                        // on both paths.
                        MyConnection.Close();

                        otVLG = null;
                    }
                }
                else
                    MyConnection.Close();
            }
        }

        /// <summary>
        /// Fetches the logger registered as "Error", and if GetLogger returns null, the exception
        /// is silently dropped.
        /// </summary>
        private static void Log(Exception ex)
        {
            GARRAVIA.Log.CLogger logger = GARRAVIA.Log.CLoggerHandler.GetLogger("Error");

            if (logger != null)
                logger.Log(ex, GARRAVIA.Log.ELogLevel.Error);
        }
    }
}
