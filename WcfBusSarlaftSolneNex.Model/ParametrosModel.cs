/*
 * A string parameter/value pair plus an EsMovil flag, false by default.
 */
namespace WcfBusSarlaftSolneNex.Model
{
    public class ParametrosModel
    {
        public string parametro { get; set; }
        public string value { get; set; }
        public bool EsMovil { get; set; }
    }
}
