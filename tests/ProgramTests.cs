/*
 * Each test copies a workbook into a new temporary folder, runs ConnUtil.dll under dotnet with
 * that folder as working directory, and captures its standard output. Afterwards, the test reads
 * the connections.xml entry of the copied workbook directly from the zip package. Output is
 * compared as exact text, line feeds included.
 */
using Xunit;

namespace ConnUtil.Tests
{
    // Each test runs the built program as a user does: a process started in a folder of workbooks.
    public class ProgramTests
    {
        /// <summary>
        /// The workbook beside the test assembly is only read and copied, so it stays unchanged
        /// across runs.
        /// </summary>
        private static readonly string Workbook = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Connections.xlsx");

        private static string Run(string folder, params string[] args)
        {
            // Prepend puts the dll path ahead of the user arguments, so Run(folder, "NEWSRV")
            // starts "dotnet ConnUtil.dll NEWSRV".
            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo("dotnet",
                System.Linq.Enumerable.Prepend(args, System.IO.Path.Combine(System.AppContext.BaseDirectory, "ConnUtil.dll")));
            start.WorkingDirectory = folder;
            start.RedirectStandardOutput = true;
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so the child cannot block on a
                // full output pipe while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private static string FolderWith(string name, byte[] content)
        {
            // Each call makes its own temporary subdirectory, so tests do not share files.
            string folder = System.IO.Directory.CreateTempSubdirectory().FullName;
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, name), content);
            return folder;
        }

        private static string[] ConnectionStrings(string path)
        {
            using (System.IO.Compression.ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(path))
            using (System.IO.Stream stream = zip.GetEntry("xl/connections.xml").Open())
            {
                // This yields the connection attribute of every dbPr element in document order,
                // matched by local name so the spreadsheetml namespace need not be given.
                return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(
                    System.Linq.Enumerable.Where(System.Xml.Linq.XDocument.Load(stream).Descendants(), e => e.Name.LocalName == "dbPr"),
                    e => (string)e.Attribute("connection")));
            }
        }

        [Fact]
        public void PointsEveryConnectionAtTheServer()
        {
            string folder = FolderWith("Connections.xlsx", System.IO.File.ReadAllBytes(Workbook));

            string output = Run(folder, "NEWSRV");

            Assert.Equal(new[]
            {
                "Provider=SQLOLEDB.1;Integrated Security=SSPI;Data Source=NEWSRV;Initial Catalog=Sales;Workstation ID=NEWSRV;Packet Size=4096",
                "Provider=SQLOLEDB.1;Workstation ID=NEWSRV;Initial Catalog=Orders;Data Source=NEWSRV;Use Encryption for Data=False"
            }, ConnectionStrings(System.IO.Path.Combine(folder, "Connections.xlsx")));
            // The second line counts files, not connections: two connections changed in one
            // workbook report 1.
            Assert.Equal("Successfully modified connection in \"Connections.xlsx\"\nSuccessfully modified 1 files\n", output);
        }

        [Fact]
        public void ChangesNoWorkbookWithoutServerOrOnAFileThatIsNoWorkbook()
        {
            byte[] original = System.IO.File.ReadAllBytes(Workbook);
            string folder = FolderWith("Connections.xlsx", original);
            Assert.Equal("Please provide server name as the parameter\n", Run(folder));
            // Byte equality shows the workbook was not even saved again when no server name is
            // given.
            Assert.Equal(original, System.IO.File.ReadAllBytes(System.IO.Path.Combine(folder, "Connections.xlsx")));

            Assert.Equal("File contains corrupted data.\n", Run(FolderWith("Notes.xlsx", System.Text.Encoding.UTF8.GetBytes("not a workbook")), "NEWSRV"));
        }
    }
}
