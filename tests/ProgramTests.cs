/*
 * Each test starts the built program through dotnet with space-separated arguments, then queries
 * Firebird directly to check which rows landed in vlog.fdb and whether KZVLOG was set in p21.fdb.
 * Reset runs first so earlier runs leave no rows or flags behind, and Run reports how many Error
 * entries the program logged.
 */
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace GARRAVIA.CS.VLOG.SST.GDI.Tests
{
    // Runs the built program as the P21 client does, against the stand-in databases of stubs/setup.sh.
    public class ProgramTests
    {
        const string szDATA = "/var/lib/firebird/3.0/data/";
        const string szMANDANT = "TEST";
        /// <summary>
        /// Swapping tests/bin for src/bin in the test output path points at the program's build
        /// folder, where its dll and Error.log are.
        /// </summary>
        static readonly string szBIN = AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("src", "bin"));

        static object Query(string szDb, string szSql, params object[] otValues)
        {
            using (FbConnection otConnection = new FbConnection("DataSource=localhost;Database=" + szDATA + szDb + ";User=SYSDBA;Password=masterkey;Charset=UTF8"))
            {
                otConnection.Open();
                FbCommand otCommand = new FbCommand(szSql, otConnection);
                // Parameters are named by position, so SQL text must refer to them as @P0, @P1 and
                // so on.
                for (int i = 0; i < otValues.Length; i++)
                    otCommand.Parameters.AddWithValue("@P" + i, otValues[i]);
                return otCommand.ExecuteScalar();
            }
        }

        static int Count(string szTable, string szColumn = "MANDANT", object otValue = null)
        {
            // With the defaults the condition is MANDANT = TEST AND MANDANT = TEST, which counts
            // every row of the company in that table.
            return Convert.ToInt32(Query("vlog.fdb", "SELECT COUNT(*) FROM " + szTable + " WHERE MANDANT = @P0 AND " + szColumn + " = @P1", szMANDANT, otValue ?? szMANDANT));
        }

        // Type and kind of the flagged vouchers, null where none is.
        static string Flagged()
        {
            return Query("p21.fdb", "SELECT LIST(BELEGTYP || BELEGART) FROM BELEG WHERE KZVLOG = @P0", "5") as string;
        }

        static void Reset()
        {
            // Clears the flag on every voucher, not only the company's.
            Query("p21.fdb", "UPDATE BELEG SET KZVLOG = NULL");
            foreach (string szTable in new[] { "ZWKOPF", "ZW_ZOLL_KOPF", "ZW_ZOLL_DETAILS" })
                Query("vlog.fdb", "DELETE FROM " + szTable + " WHERE MANDANT = @P0", szMANDANT);
        }

        // Runs the program and returns how many entries it added to the Error log.
        static int Run(string szArgs)
        {
            string szLog = Path.Combine(szBIN, "Error.log");
            // Deleting the log first makes the count cover this run only.
            File.Delete(szLog);
            ProcessStartInfo otStart = new ProcessStartInfo("dotnet");
            otStart.ArgumentList.Add(Path.Combine(szBIN, "GARRAVIA.CS.VLOG.SST.GDI.dll"));
            foreach (string szArg in szArgs.Split(' '))
                otStart.ArgumentList.Add(szArg.Replace("DB/", szDATA));
            Process.Start(otStart).WaitForExit();
            // CLogger writes one [Error] marker per entry, so the match count equals the entries
            // logged.
            return File.Exists(szLog) ? Regex.Matches(File.ReadAllText(szLog), @"\[Error\]").Count : 0;
        }

        [Fact]
        public void Export_WritesHeaderAndLinesAndSetsFlag()
        {
            Reset();
            Assert.Equal(0, Run("TEST A AU 1001 masterkey SYSDBA DB/p21.fdb 3050 localhost"));
            Assert.Equal(1, Count("ZWKOPF", "KUNDE", "Müller GmbH"));
            Assert.Equal(1, Count("ZW_ZOLL_KOPF", "KUNDE", "Müller GmbH"));
            Assert.Equal(2, Count("ZW_ZOLL_DETAILS", "BELEGNR", 1001));
            Assert.Equal(1, Count("ZW_ZOLL_DETAILS", "ARTIKELTEXT", "Präzisionsteil"));
            // The result joins BELEGTYP and BELEGART of the one flagged voucher.
            Assert.Equal("AAU", Flagged());

            // Exported again into rows that are already there: the insert fails, is logged, no flag.
            Query("p21.fdb", "UPDATE BELEG SET KZVLOG = NULL");
            Assert.Equal(1, Run("TEST A AU 1001 masterkey SYSDBA DB/p21.fdb 3050 localhost"));
            Assert.Null(Flagged());
        }

        /// <summary>
        /// Per the data, voucher 9999 logs nothing and exports nothing, a missing database logs one
        /// error, a non-numeric port logs one error yet still exports, and a missing last argument
        /// logs and exports nothing.
        /// </summary>
        [Theory]
        [InlineData("TEST A AU 9999 masterkey SYSDBA DB/p21.fdb 3050 localhost", 0, false)]
        [InlineData("TEST A AU 1001 masterkey SYSDBA DB/none.fdb 3050 localhost", 1, false)]
        [InlineData("TEST A AU 1001 masterkey SYSDBA DB/p21.fdb port localhost", 1, true)]
        [InlineData("TEST A AU 1001 masterkey SYSDBA DB/p21.fdb 3050", 0, false)]
        public void Run_LogsFailuresAndExportsOnlyWhenItCan(string szArgs, int nLogged, bool bExported)
        {
            Reset();
            Assert.Equal(nLogged, Run(szArgs));
            // With the defaults, Count counts all of the company's rows in the table.
            Assert.Equal(bExported ? 1 : 0, Count("ZWKOPF"));
            Assert.Equal(bExported ? 2 : 0, Count("ZW_ZOLL_DETAILS"));
            Assert.Equal(bExported ? "AAU" : null, Flagged());
        }
    }
}
