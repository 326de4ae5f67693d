namespace CashOut.Model
{
    /// <summary>
    /// Nested object of the gateway's transaction JSON; the service reads none of its fields.
    /// </summary>
    public class Idform
    {
        public int id { get; set; }
    }
}
