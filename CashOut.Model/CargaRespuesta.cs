/*
 * Holds the same file fields as CargaOperacion, but the file is tied to an order through
 * idOrdenDispercion rather than to a client id.
 */
namespace CashOut.Model
{
    public class CargaRespuesta
    {
        public int idOrdenDispercion { get; set; }
        public string nombreArchivo { get; set; }
        public string extensionArchivo { get; set; }
        public long tamanoArchivo { get; set; }
        public string base64BinaryArchivo { get; set; }
    }

}
