/*
 * Flat record for one entry matched by a search, the element type of ConsultaModel.content. Apart
 * from the int id and the nullable ints idInfolaft and IdConsulta, every field is a string,
 * including dates, score, pep and the archivo slots, so no parsing or format rule applies here and
 * any text is kept as given. Fields are grouped by prefix (cargo, direccion, alias, ciudadania,
 * nacimiento, sancion, noticia), each group holding one value per field rather than a list.
 */
namespace WcfBusSarlaftSolneNex.Model
{
    public class RegistrosConsultaModel
    {
        /// <summary>
        /// Non-nullable, so an unset id reads as 0 and cannot be told apart from a real 0.
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays null instead of becoming 0.
        /// </summary>
        public int? idInfolaft { get; set; }
        public string codigoLista { get; set; }
        public string nombreLista { get; set; }
        /// <summary>
        /// Three parallel identifier slots, each an unconstrained string that may be null.
        /// </summary>
        public string idRegistro { get; set; }
        public string idRegistro2 { get; set; }
        public string idRegistro3 { get; set; }
        public string sublista1 { get; set; }
        public string sublista2 { get; set; }
        /// <summary>
        /// Dates are strings, so comparing or sorting them needs parsing first; string order
        /// matches date order only when the text format sorts that way.
        /// </summary>
        public string fechaIngreso { get; set; }
        public string fechaModificacion { get; set; }
        public string comentarios { get; set; }
        public string link { get; set; }
        /// <summary>
        /// The full name here and the split parts below are separate properties; nothing keeps them
        /// in step, so each must be set on its own.
        /// </summary>
        public string nombres { get; set; }
        public string primerNombre { get; set; }
        public string segundoNombre { get; set; }
        public string primerApellidoORazonSocial { get; set; }
        public string segundoApellido { get; set; }
        public string genero { get; set; }
        public string pelo { get; set; }
        public string ojos { get; set; }
        public string altura { get; set; }
        public string peso { get; set; }
        public string raza { get; set; }
        public string cicatricasMarcas { get; set; }
        public string lenguaje { get; set; }
        public string bio { get; set; }
        public string bioFuente { get; set; }
        public string fuente { get; set; }
        public string twitter { get; set; }
        public string facebook { get; set; }
        public string tipo { get; set; }
        public string idIdentfy { get; set; }
        public string id2 { get; set; }
        public string idTipo { get; set; }
        public string idCiudad { get; set; }
        public string idPais { get; set; }
        public string idEmision { get; set; }
        public string idExpiracion { get; set; }
        public string idNota { get; set; }
        public string cargo { get; set; }
        public string cargoFuncion { get; set; }
        public string cargoEntidad { get; set; }
        public string cargoNivel { get; set; }
        public string cargoPublico { get; set; }
        public string cargoPeriodo { get; set; }
        public string cargoFechaInicio { get; set; }
        public string cargoFechaInicioFuente { get; set; }
        public string cargoFechaFinal { get; set; }
        public string cargoFechaFinalFuente { get; set; }
        public string cargoCiudad { get; set; }
        public string cargoProvincia { get; set; }
        public string cargoPais { get; set; }
        public string cargoTipoReconocimiento { get; set; }
        public string pep { get; set; }
        public string direccion { get; set; }
        public string direccion2 { get; set; }
        public string direccion3 { get; set; }
        public string direccionCiudad { get; set; }
        public string direccionProvincia { get; set; }
        public string direccionCodigoPostal { get; set; }
        public string direccionPais { get; set; }
        public string direccionComentarios { get; set; }
        /// <summary>
        /// Single strings, so one record holds one alias unless several are joined into one value.
        /// </summary>
        public string alias { get; set; }
        public string aliasNombres { get; set; }
        public string aliasApellidos { get; set; }
        public string aliasTipo { get; set; }
        public string aliasCategoria { get; set; }
        public string ciudadania { get; set; }
        public string ciudadaniaPrincipal { get; set; }
        public string nacimientoFecha { get; set; }
        public string nacimientoCiudad { get; set; }
        public string nacimientoPais { get; set; }
        public string nacimientoPaisPrincipal { get; set; }
        public string nacimientoComentarios { get; set; }
        public string sancion { get; set; }
        public string sacionTipo { get; set; }
        public string sancionFechaInicial { get; set; }
        public string sancionFechaFinal { get; set; }
        public string sancionPeriodo { get; set; }
        public string sancionMulta { get; set; }
        public string sancionEntidadAfectada { get; set; }
        public string noticiaMedio { get; set; }
        public string noticiaSeccion { get; set; }
        public string noticiaTitulo { get; set; }
        public string noticiaFuente { get; set; }
        public string noticiaResumen { get; set; }
        public string noticiaDelito { get; set; }
        public string noticiaEstadoProcesional { get; set; }
        public string noticiaDelitosRelacionados { get; set; }
        /// <summary>
        /// Five fixed attachment slots; unused ones stay null.
        /// </summary>
        public string archivo1 { get; set; }
        public string archivo2 { get; set; }
        public string archivo3 { get; set; }
        public string archivo4 { get; set; }
        public string archivo5 { get; set; }
        public string foto { get; set; }
        public string code { get; set; }
        /// <summary>
        /// Text, whereas SemaforoSarlaftModel.ScoreDesde and ScoreHasta are doubles, so comparing a
        /// score with those bounds needs parsing first, e.g. "0.85" to 0.85.
        /// </summary>
        public string score { get; set; }
        public string riskLevel { get; set; }

        /*Campos Externos*/
        public int? IdConsulta { get; set; }
    }
}
