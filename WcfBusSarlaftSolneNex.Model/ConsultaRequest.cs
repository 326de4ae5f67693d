/*
 * Search input of name, identification, level and origin text; unset int ids read as 0.
 */
namespace WcfBusSarlaftSolneNex.Model
{
    public class ConsultaRequest
    {
        public string nombres { get; set; }
        public string identificacion { get; set; }
        public string level { get; set; }
        public string origen { get; set; }
        public int idPadre { get; set; }
        public int idCargaMasiva { get; set; }
    }
}
