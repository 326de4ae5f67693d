namespace CashOut.Model
{
    /// <summary>
    /// Nested object of the gateway's transaction JSON; the service reads none of its fields.
    /// </summary>
    public class Idperson2
    {
        public int id { get; set; }
    }
}
