namespace CashOut.Data
{
    /// <summary>
    /// Database numbers that Conexion reads a connection string for.
    /// </summary>
    public static class TipoConexiones
    {
        public const int DB_CASH_OUT_RENVELIO = 2;
    }
}
