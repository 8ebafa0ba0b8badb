// GeneradorRCOF, EnviadorRCOF and ConsEstadoRCOF: the day's folio-consumption report built, sent and judged, each worker as the cycle starts it.
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using ChileSystems.DTE.Engine.RCOF;
using PribeVo;
using PribeVo.Configuraciones;
using PribeVo.RCOF;
using Xunit;

namespace Rentenor.Tests
{
    /// <summary>
    /// All tests here reuse instance 8 and company 10000001's tables. This works only because the
    /// assembly attribute runs tests one at a time.
    /// </summary>
    public class RcofTests
    {
        static readonly DateTime Dia = new DateTime(2026, 11, 20);
        static readonly Suscriptor Uno = Entorno.Empresa("10000001", "9", "SI");
        /// <summary>
        /// Reads the state, reason and track id of one day's report row, chosen by fecha_contable.
        /// </summary>
        const string Consulta = "SELECT estado_sii, motivo_sii, trackid FROM xmlrcof_10000001 WHERE fecha_contable = @p0";

        /// <summary>
        /// Each row gets estado 3 and trackid "1". The dias offset moves both the row's date and
        /// the XML date.
        /// </summary>
        static void Documento(int tipo, int folio, int neto, int exento, int referencia = 0, int dias = 0) =>
            Entorno.InsertarDte("10000001", tipo, folio, Dia.AddDays(dias), 3, "1", Entorno.Dte("10000001-9", tipo, folio, Dia.AddDays(dias), neto, exento, tipoReferencia: referencia));

        /// <summary>The day's 39, 41 and 61 documents and its pending row, then the report generated.</summary>
        static async Task Generar()
        {
            Entorno.Configurar(8, Uno, Entorno.Empresa("10000002", "7"));
            Entorno.Vaciar("10000001");
            Entorno.Vaciar("10000002");
            // Expected totals: type 39 is 1190 + 895 = 2085. Type 41 is 700 + 100 = 800. Type 61
            // counts note 240 (100 + 19 = 119) and note 242 (50), giving 169. Note 244 references
            // type 33 and is excluded. Folio 226 falls on the next day, so the type 39 range ends
            // at 222.
            Documento(39, 220, 1000, 0);
            Documento(39, 222, 500, 300);
            Documento(39, 226, 1000, 0, dias: 1);
            Documento(41, 230, 0, 700);
            Documento(41, 232, 0, 100);
            Documento(61, 240, 100, 0, 39);
            Documento(61, 242, 0, 50, 41);
            Documento(61, 244, 1000, 0, 33);
            // Only the date and sequence are given; the generator must fill in the rest of the
            // row.
            Entorno.Sql("INSERT INTO xmlrcof_10000001 (fecha_contable, secuencia_envio) VALUES (@p0, 1)", Dia);
            await new GeneradorRCOF("10000001").Actualizar();
        }

        [Fact]
        public async Task GeneraElRcofDelDiaConSusRangosYTotales()
        {
            await Generar();
            // The second company does not issue the report but gets the same pending row. This
            // shows the generator skips it.
            Entorno.Sql("INSERT INTO xmlrcof_10000002 (fecha_contable, secuencia_envio) VALUES (@p0, 1)", Dia);
            await new GeneradorRCOF("10000002").Actualizar();

            var fila = Entorno.Fila("SELECT cant39, cant41, cant61, total39, total41, total61, trackid, fecha_creacion, rcof_xml FROM xmlrcof_10000001 WHERE fecha_contable = @p0", Dia);
            // 39: exempt lines 300, plus net 1500 and VAT 285 from the VAT-inclusive lines 1190 + 595;
            // 41: header MntExe; 61: header MntTotal of the notes that reference a boleta.
            Assert.Equal(new object[] { "220-222", "230-232", "240-242", 2085, 800, 169, "-1" }, fila.Take(7).ToArray());
            Assert.IsType<DateTime>(fila[7]);
            XNamespace s = "http://www.sii.cl/SiiDte", ds = "http://www.w3.org/2000/09/xmldsig#";
            var rcof = XDocument.Parse(Entorno.Latin1.GetString((byte[])fila[8]));
            var r39 = rcof.Descendants(s + "Resumen").Single(r => (string)r.Element(s + "TipoDocumento") == "39");
            Assert.Equal("1500 285 300 2085 2", string.Join(" ", new[] { "MntNeto", "MntIva", "MntExento", "MntTotal", "FoliosUtilizados" }.Select(n => (string)r39.Element(s + n))));
            // The signature's Reference URI must point at the DocumentoConsumoFolios ID, so the
            // signature covers that element.
            Assert.Equal("#" + (string)rcof.Root.Element(s + "DocumentoConsumoFolios").Attribute("ID"), (string)rcof.Descendants(ds + "Reference").Single().Attribute("URI"));
            // A company that does not issue RCOF keeps its row pending.
            Assert.Equal(DBNull.Value, Entorno.Sql("SELECT fecha_creacion FROM xmlrcof_10000002"));
        }

        [Fact]
        public async Task SiLaConsultaDeVentasFallaElDiaSiguePendiente()
        {
            Entorno.Configurar(8, Uno);
            Entorno.Vaciar("10000001");
            Entorno.Sql("INSERT INTO xmlrcof_10000001 (fecha_contable, secuencia_envio) VALUES (@p0, 1)", Dia);
            // Only the sales connection gets a failing login; every other connection still works.
            Conf.Datos.CnxVentas = Entorno.Cnx(clave: "clave-erronea");

            await new GeneradorRCOF("10000001").Actualizar();

            Assert.Equal(DBNull.Value, Entorno.Sql("SELECT fecha_creacion FROM xmlrcof_10000001"));
        }

        [Fact]
        public async Task ElRcofGeneradoSeEnviaYGuardaSuTrackId()
        {
            await Generar();

            await new EnviadorRCOF("10000001").Actualizar();

            var fila = Entorno.Fila(Consulta, Dia);
            // Sending moves the row from the "-1" track id to 2, with the SII's status text and a
            // positive numeric track id.
            Assert.Equal(new object[] { 2, "Envio recibido por el SII (STATUS 0)" }, fila.Take(2).ToArray());
            Assert.True(long.Parse((string)fila[2]) > 0);
        }

        [Fact]
        public async Task ElRcofEnviadoRecibeSuVeredicto()
        {
            await Generar();
            await new EnviadorRCOF("10000001").Actualizar();

            await new ConsEstadoRCOF("10000001").Actualizar();

            Assert.Equal(new object[] { 3, "Envio Procesado | RCOF aceptado sin reparos." }, Entorno.Fila(Consulta, Dia).Take(2).ToArray());
        }

        [Fact]
        public async Task LosRechazosYReparosCierranElRcofYLoPendienteSigueEnDos()
        {
            Entorno.Configurar(8, Uno);
            Entorno.Vaciar("10000001");
            // The report is built by hand so that each day's row can carry a differently broken
            // upload.
            var rcof = new ConsumoFolios();
            rcof.DocumentoConsumoFolios.Id = "RCOF_PRUEBA";
            rcof.DocumentoConsumoFolios.Caratula.RutEmisor = "10000001-9";
            rcof.DocumentoConsumoFolios.Caratula.SecEnvio = "1";
            rcof.DocumentoConsumoFolios.Resumen.Add(new Resumen { TipoDocumento = ChileSystems.DTE.Engine.Enum.TipoDTE.DTEType._61, MntNeto = 100, MntIva = 20, TasaIVA = 19, MntTotal = 120 });
            byte[] firmado = rcof.Firmar(Conf.Datos.X509.Certificado, "", "");
            Enviado(1, Entorno.Subir(Entorno.Cambiar(firmado, "<SecEnvio>1<", "<SecEnvio>2<"), Uno));   // RFR
            Enviado(2, Entorno.Subir(Entorno.Latin1.GetBytes("<Otro/>"), Uno));                         // RSC
            Enviado(3, Entorno.Subir(firmado, Entorno.Empresa("10000002", "7")));                       // -3: another company's upload
            // Track id 1 is never uploaded, so this row expects estado 2 to stay unchanged.
            Enviado(4, 1);                                                                               // -11: unknown track id
            Enviado(5, Entorno.Subir(firmado, Uno));                                                     // REPAROS: MntIva is not 19% of MntNeto

            // A single run handles all five rows, because each one is in estado 2.
            await new ConsEstadoRCOF("10000001").Actualizar();

            // Rejections close the row with estado 5, reparos with 4, and the unknown track id
            // stays at 2. When the SII gives no detail, the reason ends with " | ".
            Assert.Equal(new object[] { 5, "Rechazado por Error en Firma | " }, Estado(1));
            Assert.Equal(new object[] { 5, "Rechazado por Error en Schema | " }, Estado(2));
            Assert.Equal(new object[] { 5, "Error: RUT de la empresa no autorizado para este TrackId | " }, Estado(3));
            Assert.Equal(new object[] { 2, "Error: TrackId no existe | " }, Estado(4));
            Assert.Equal(new object[] { 4, "Envio Procesado | RCOF aceptado con reparos." }, Estado(5));
        }

        /// <summary>
        /// The track id is stored as text, and dia picks the day of the month.
        /// </summary>
        static void Enviado(int dia, long trackid) =>
            Entorno.Sql("INSERT INTO xmlrcof_10000001 (fecha_contable, secuencia_envio, trackid, estado_sii) VALUES (@p0, 1, @p1, 2)", new DateTime(2026, 11, dia), trackid.ToString());

        static object[] Estado(int dia) => Entorno.Fila(Consulta, new DateTime(2026, 11, dia)).Take(2).ToArray();
    }
}
