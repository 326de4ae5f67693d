/*
 * User account data: names, email, password, phone, an active flag, registration time and a
 * VerAdmin flag; both flags are false when unset.
 */
using System;

namespace WcfBusSarlaftSolneNex.Model
{
    public class UsuariosModel
    {
        public int ID { get; set; }
        public string Nombres { get; set; }
        public string Apellidos { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string Telefono { get; set; }
        public bool Estado { get; set; }
        public DateTime FechaRegistro { get; set; }
        public bool VerAdmin { get; set; }
    }
}
