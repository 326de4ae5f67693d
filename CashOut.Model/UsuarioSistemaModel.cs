/*
 * System user account with a login name, password text, session token, profile and an optional
 * IdCliente link. Its dates and Estado are nullable.
 */
using System;

namespace CashOut.Model
{
    public class UsuarioSistemaModel
    {
        public Int32 Id { get; set; }
        public String Nombre { get; set; }
        public String Username { get; set; }
        public String Password { get; set; }
        public Nullable<System.DateTime> FechaUltimoIngreso { get; set; }
        public Nullable<System.DateTime> FechaCreacion { get; set; }
        public Nullable<Boolean> Estado { get; set; }
        public String TokenSession { get; set; }
        public Nullable<Int32> IdCliente { get; set; }
        public String Perfil { get; set; }
    }
}
