// Stand-in for the maker's payment gateway client. The gateway is a billing service, so this
// stand-in answers unpaid: it knows only the transactions that a test's own call has recorded as
// JSON files (<id>.json, a TransaccionMerchant) in the folder of the app setting
// "PasarellaTransacciones", and returns null for any other id. Nothing reads as paid unless such
// a recorded file says so.
using CashOut.Model;
using Newtonsoft.Json;
using System.Configuration;
using System.IO;

namespace WcfBusSarlaftSolneNex.Cliente
{
    public class ClientePasarella
    {
        public TransaccionMerchant GetTransaccionMerchant(int id)
        {
            string carpeta = ConfigurationManager.AppSettings["PasarellaTransacciones"];
            string archivo = Path.Combine(carpeta ?? "", id + ".json");
            if (string.IsNullOrEmpty(carpeta) || !File.Exists(archivo))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<TransaccionMerchant>(File.ReadAllText(archivo));
        }
    }
}
