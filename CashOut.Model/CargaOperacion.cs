/*
 * Carries one client's uploaded file: its name, its extension, its size as a long and its contents
 * as a Base64 string.
 */
namespace CashOut.Model
{
    public class CargaOperacion
    {
        public int idCliente { get; set; }
        public string nombreArchivo { get; set; }
        public string extensionArchivo { get; set; }
        public long tamanoArchivo { get; set; }
        public string base64BinaryArchivo { get; set; }
    }
}
