/*
 * Rewrites the OLE DB connection strings of every .xlsx workbook in the current directory so they
 * point at the server named by the first argument, then saves each workbook. A single Excel
 * instance opens the files one after another, edits each OLE DB connection in place, and is quit
 * in the finally block. Any exception ends the whole run.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace ConnUtil
{
    class Program
    {
        static void Main(string[] args)
        {
            int cons = 0;
            string ds = "Data Source=";
            string ws = "Workstation ID=";
            string[] files = System.IO.Directory.GetFiles(System.IO.Directory.GetCurrentDirectory(), "*.xlsx",
                System.IO.SearchOption.TopDirectoryOnly);

            Excel.Application excelApp = null;
            try
            {
                // Without an argument there is no server name to insert, so the program exits
                // before Excel is started.
                if (args.Length == 0)
                { System.Console.WriteLine("Please provide server name as the parameter");
                    System.Environment.Exit(0);
                }
                ds += args[0];
                ws += args[0]; 
                excelApp = new Excel.ApplicationClass();

                for (int i = 0; i < files.Length; i++)
                {

                    Excel.Workbook book = excelApp.Workbooks.Open(files[i],
                        0, false, 5, "", "", true,
                        Excel.XlPlatform.xlWindows, "\t", false, false, 0, false, false, false);
                    cons = book.Connections.Count;
                    string conn = "";

                    for (int j = 0; j < cons; j++)
                    {
                        conn = "";
                        // Excel's Connections collection is 1-based, hence j + 1.
                        Excel.WorkbookConnection wbC = book.Connections[j + 1];
                        // Only OLE DB connections carry an editable connection string here; all
                        // other connection types are left untouched.
                        if (wbC.Type != Excel.XlConnectionType.xlConnectionTypeOLEDB)
                        {
                            continue;
                        }
                        string source = (string)wbC.OLEDBConnection.Connection;
                        string[] sourceArr = source.Split(';');
                        for (int k = 0; k < sourceArr.Length; k++)
                        {
                            // The match is case-sensitive and can be anywhere in the segment, and
                            // the whole segment is replaced. For example, with argument "srv",
                            // "Data Source=old" becomes "Data Source=srv".
                            int pos = sourceArr[k].IndexOf("Data Source=");
                            if (pos != -1)
                            {
                                sourceArr[k] = ds;
                            }
                            else
                            {
                                pos = sourceArr[k].IndexOf("Workstation ID=");
                                if (pos != -1)
                                {
                                    sourceArr[k] = ws;
                                }
                            }
                        }
                        for (int k = 0; k < sourceArr.Length; k++)
                        {
                            conn = conn + sourceArr[k] + ";";
                        }
                        // TrimEnd strips every trailing ';', so a trailing empty segment from the
                        // original string is dropped too.
                        conn = conn.TrimEnd(';');


                        wbC.OLEDBConnection.Connection = conn;
                    }
                    book.Save();
                    book.Close(true, "", false);

                    System.Console.WriteLine("Successfully modified connection in \"" + System.IO.Path.GetFileName(files[i]) + "\"");
                }
                // This line is only reached when no file failed, so the count equals files.Length.
                System.Console.WriteLine("Successfully modified " + files.Length.ToString() + " files");

            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            finally
            {
                if (excelApp != null)
                {
                    // Quitting here stops the Excel process even after an exception.
                    excelApp.Quit();
                }
            }
        }
    }
}
