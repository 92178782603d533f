// A stand-in for Microsoft Excel with only the members that ConnUtil calls. It reads and writes
// the workbook file itself through DocumentFormat.OpenXml instead of driving Excel over COM.
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlPlatform
    {
        xlWindows = 2
    }

    // Numbered as the type of a connection in the workbook file.
    public enum XlConnectionType
    {
        xlConnectionTypeOLEDB = 5
    }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
            foreach (SpreadsheetDocument document in Workbooks.Opened)
            {
                document.Dispose();
            }
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Workbooks
    {
        internal System.Collections.Generic.List<SpreadsheetDocument> Opened { get; } = new System.Collections.Generic.List<SpreadsheetDocument>();

        /// <summary>
        /// Every argument but Filename is ignored here, and the file always opens writable, unlike
        /// Excel, which honours ReadOnly and Password.
        /// </summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            Opened.Add(SpreadsheetDocument.Open(Filename, true, new OpenSettings { AutoSave = false }));
            return new Workbook(Opened[Opened.Count - 1]);
        }
    }

    public class Workbook
    {
        private readonly SpreadsheetDocument document;

        internal Workbook(SpreadsheetDocument document)
        {
            this.document = document;
            Connections = new Connections(System.Linq.Enumerable.ToArray(
                document.WorkbookPart.ConnectionsPart?.Connections.Elements<Connection>() ?? new Connection[0]));
        }

        public Connections Connections { get; }

        public void Save()
        {
            document.Save();
        }

        /// <summary>
        /// All arguments are ignored here, unlike Excel, which saves when SaveChanges is true;
        /// disposing with AutoSave off keeps no unsaved edits.
        /// </summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            document.Dispose();
        }
    }

    public class Connections
    {
        private readonly Connection[] items;

        internal Connections(Connection[] items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Length; }
        }

        public WorkbookConnection this[int index]
        {
            get { return new WorkbookConnection(items[index - 1]); }
        }
    }

    public class WorkbookConnection
    {
        internal WorkbookConnection(Connection connection)
        {
            Type = (XlConnectionType)(connection.Type?.Value ?? 0);
            OLEDBConnection = new OLEDBConnection(connection.DatabaseProperties);
        }

        public XlConnectionType Type { get; }

        public OLEDBConnection OLEDBConnection { get; }
    }

    public class OLEDBConnection
    {
        private readonly DatabaseProperties properties;

        internal OLEDBConnection(DatabaseProperties properties)
        {
            this.properties = properties;
        }

        public object Connection
        {
            get { return properties.Connection.Value; }
            set { properties.Connection = (string)value; }
        }
    }
}
