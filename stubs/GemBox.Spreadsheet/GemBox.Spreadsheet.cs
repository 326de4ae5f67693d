// Stand-in for GemBox.Spreadsheet (not served by NuGet here): only the members the service calls.
// An .xlsx is read through EPPlus; any other content is read as comma- or semicolon-separated
// text. The free key's limit stays in force: a sheet of more than 150 rows is refused.
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GemBox.Spreadsheet
{
    public static class SpreadsheetInfo
    {
        internal static string Licencia;

        public static void SetLicense(string key)
        {
            Licencia = key;
        }
    }

    public class ExcelFile
    {
        private const int MaximoFilasGratis = 150;

        public List<ExcelWorksheet> Worksheets { get; } = new List<ExcelWorksheet>();

        public static ExcelFile Load(Stream stream)
        {
            if (SpreadsheetInfo.Licencia == null)
            {
                throw new InvalidOperationException("Please use SpreadsheetInfo.SetLicense method to set your license key.");
            }
            MemoryStream contenido = new MemoryStream();
            stream.CopyTo(contenido);
            byte[] bytes = contenido.ToArray();
            ExcelFile archivo = new ExcelFile();
            if (bytes.Length > 1 && bytes[0] == 'P' && bytes[1] == 'K')
            {
                if (ExcelPackage.License.LicenseKey == null)
                {
                    ExcelPackage.License.SetNonCommercialPersonal("CashOut");
                }
                using (ExcelPackage paquete = new ExcelPackage(new MemoryStream(bytes)))
                {
                    foreach (OfficeOpenXml.ExcelWorksheet hoja in paquete.Workbook.Worksheets)
                    {
                        ExcelWorksheet leida = new ExcelWorksheet();
                        int filas = hoja.Dimension?.End.Row ?? 0;
                        int columnas = hoja.Dimension?.End.Column ?? 0;
                        for (int f = 1; f <= filas; f++)
                        {
                            leida.Rows.Agregar(Enumerable.Range(1, columnas).Select(c => hoja.Cells[f, c].Value).ToArray());
                        }
                        archivo.Worksheets.Add(leida);
                    }
                }
            }
            else
            {
                ExcelWorksheet leida = new ExcelWorksheet();
                using (StreamReader lector = new StreamReader(new MemoryStream(bytes)))
                {
                    string linea;
                    while ((linea = lector.ReadLine()) != null)
                    {
                        leida.Rows.Agregar(linea.Split(',', ';').Select(v => (object)v).ToArray());
                    }
                }
                archivo.Worksheets.Add(leida);
            }
            // The row limit applies whatever key was set, while in GemBox only the free key limits
            // a sheet to 150 rows and a bought key lifts it.
            if (archivo.Worksheets.Any(h => h.Rows.Count > MaximoFilasGratis))
            {
                throw new InvalidOperationException("Free limit reached: a sheet of more than " + MaximoFilasGratis + " rows needs a license key.");
            }
            return archivo;
        }
    }

    public class ExcelWorksheet
    {
        public ExcelRowCollection Rows { get; } = new ExcelRowCollection();
    }

    public class ExcelRowCollection
    {
        private readonly List<ExcelRow> filas = new List<ExcelRow>();

        public int Count => filas.Count;

        public ExcelRow this[int index] => index < filas.Count ? filas[index] : new ExcelRow(new object[0]);

        internal void Agregar(object[] valores)
        {
            filas.Add(new ExcelRow(valores));
        }
    }

    public class ExcelRow
    {
        public ExcelRow(object[] valores)
        {
            Cells = new ExcelCellCollection(valores);
        }

        public ExcelCellCollection Cells { get; }
    }

    public class ExcelCellCollection
    {
        private readonly object[] valores;

        internal ExcelCellCollection(object[] valores)
        {
            this.valores = valores;
        }

        public ExcelCell this[int index] => new ExcelCell { Value = index < valores.Length ? valores[index] : null };
    }

    public class ExcelCell
    {
        public object Value { get; set; }
    }
}
