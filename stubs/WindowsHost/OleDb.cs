// Stand-in for the Jet 4.0 OLE DB provider (System.Data.OleDb), which Mono does not implement.
// It reads the Excel 97-2003 workbook named by Data Source with ExcelDataReader: the first row
// gives the column names (HDR=Yes), and a query names the columns and the sheet, as in
// "select ITEM,EN from [Sheet1$]". Only the members that the wizard calls are here.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        readonly string dataSource;
        internal IExcelDataReader Workbook;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            dataSource = (string)builder["Data Source"];
        }

        public void Open()
        {
            Workbook = ExcelReaderFactory.CreateBinaryReader(File.OpenRead(dataSource));
        }

        public void Dispose()
        {
            if (Workbook != null) Workbook.Dispose();
            Workbook = null;
        }
    }

    public sealed class OleDbCommand
    {
        static readonly Regex Select = new Regex(@"^\s*select\s+(?<columns>.+?)\s+from\s+\[(?<sheet>[^\]]+)\$\]\s*$", RegexOptions.IgnoreCase);
        readonly string commandText;
        readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            commandText = cmdText;
            this.connection = connection;
        }

        /// <summary>
        /// Reads the named columns of every row below the header, as Jet does; an empty cell
        /// reads as DBNull. A sheet or a column that is not there throws.
        /// </summary>
        public OleDbDataReader ExecuteReader()
        {
            Match query = Select.Match(commandText);
            if (!query.Success) throw new InvalidOperationException("Syntax error in query: " + commandText);
            if (connection.Workbook == null) throw new InvalidOperationException("The connection is not open.");
            IExcelDataReader workbook = connection.Workbook;
            string sheet = query.Groups["sheet"].Value;
            workbook.Reset();
            while (!string.Equals(workbook.Name, sheet, StringComparison.OrdinalIgnoreCase))
            {
                if (!workbook.NextResult()) throw new InvalidOperationException("The sheet '" + sheet + "$' is not in the workbook.");
            }

            List<string> header = new List<string>();
            if (workbook.Read())
            {
                for (int i = 0; i < workbook.FieldCount; i++) header.Add(Convert.ToString(workbook.GetValue(i)));
            }
            string[] columns = query.Groups["columns"].Value.Split(',');
            int[] fields = new int[columns.Length];
            for (int c = 0; c < columns.Length; c++)
            {
                columns[c] = columns[c].Trim();
                fields[c] = header.FindIndex(name => string.Equals(name, columns[c], StringComparison.OrdinalIgnoreCase));
                if (fields[c] == -1) throw new InvalidOperationException("No value given for one or more required parameters: " + columns[c]);
            }

            List<object[]> rows = new List<object[]>();
            while (workbook.Read())
            {
                object[] row = new object[fields.Length];
                for (int c = 0; c < fields.Length; c++) row[c] = workbook.GetValue(fields[c]) ?? DBNull.Value;
                rows.Add(row);
            }
            return new OleDbDataReader(columns, rows);
        }
    }

    public sealed class OleDbDataReader
    {
        readonly string[] columns;
        readonly List<object[]> rows;
        int position = -1;

        internal OleDbDataReader(string[] columns, List<object[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public bool Read()
        {
            position++;
            return position < rows.Count;
        }

        public object this[string name]
        {
            get
            {
                int field = Array.FindIndex(columns, column => string.Equals(column, name, StringComparison.OrdinalIgnoreCase));
                if (field == -1) throw new IndexOutOfRangeException(name);
                return rows[position][field];
            }
        }
    }
}
