// MailCli (the signed envelope to the receiver's exchange address) and MailCom (envelope and PDF to correo_com), each worker as the cycle starts it.
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVo;
using PribeVo.Configuraciones;
using SIMPLE_API.Security.Encrypt;
using Xunit;

namespace Rentenor.Tests
{
    /// <summary>
    /// Each test first calls Preparar, then inserts accepted documents for company 10000001 and
    /// checks the delivery columns that MailCli or MailCom update.
    /// </summary>
    public class CorreoTests
    {
        /// <summary>
        /// The same fixed date is used for every document in these tests.
        /// </summary>
        static readonly DateTime Fecha = new DateTime(2026, 11, 12);

        /// <summary>
        /// Inserts an accepted document whose XML names the given receiver. correoCom is only
        /// passed when MailCom needs an address.
        /// </summary>
        static void Aceptado(int folio, string receptor, string correoCom = null) =>
            Entorno.InsertarDte("10000001", 33, folio, Fecha, 3, "1", Entorno.Dte("10000001-9", 33, folio, Fecha, 1000, 0, receptor), correoCom);

        /// <summary>
        /// The columns come back as [0] envio_cli, [1] correo_cli, [2] envioDTEID_cliente and [3]
        /// envio_com.
        /// </summary>
        static object[] Envio(int folio) =>
            Entorno.Fila("SELECT envio_cli, correo_cli, envioDTEID_cliente, envio_com FROM xmlventas_10000001 WHERE tipo_sii = 33 AND numdoc = @p0", folio);

        /// <summary>
        /// Clears the company's documents and removes both test RUTs from the contribuyentes
        /// tables, so each test starts with neither one listed.
        /// </summary>
        static void Preparar()
        {
            Entorno.Configurar(6, Entorno.Empresa("10000001", "9", "SI"));
            Entorno.Vaciar("10000001");
            Entorno.Sql("DELETE FROM contribuyentes1 WHERE [RUT] = '20000001-1'");
            Entorno.Sql("DELETE FROM contribuyentes2 WHERE [RUT] IN ('20000001-1', '10000002-7')");
        }

        [Fact]
        public async Task MailCliEnviaElSobreFirmadoAlCorreoDeIntercambio()
        {
            Preparar();
            Conf.Datos.Produccion = "SI";
            Aceptado(250, "10000002-7");   // only the SII publishes its address
            Aceptado(251, "20000009-9");   // known nowhere

            var reloj = System.Diagnostics.Stopwatch.StartNew();
            // The task is taken without awaiting, so the clock measures only how long the call
            // takes to return.
            var envio = new MailCli("10000001").Actualizar();
            Assert.InRange(reloj.ElapsedMilliseconds, 0, 1000);   // packaging (1.5 s a document) leaves the caller's thread free
            await envio;

            // Exactly one mail must reach the exchange address, and its attachment is the signed
            // envelope.
            string sobre = Assert.Single(Entorno.Correo("intercambio@empresados.example", "T33F250")).Value;
            Assert.Contains("<EnvioDTE", sobre);
            Assert.Contains("SignatureValue", sobre);
            var fila = Envio(250);
            // A sent document is marked 1 in envio_cli and keeps the address it was sent to.
            Assert.Equal(new object[] { 1, "intercambio@empresados.example" }, fila.Take(2).ToArray());
            Assert.StartsWith("SetDoc33F250T", (string)fila[2]);
            // The receiver known nowhere gets 10 instead of 1.
            Assert.Equal(10, Envio(251)[0]);
        }

        [Fact]
        public async Task ElCorreoSeBuscaEnContribuyentes1Luego2YFueraDeProduccionEsElDePruebas()
        {
            Preparar();
            try
            {
                // 20000001-1 is in both tables with different addresses, which shows
                // contribuyentes1 is checked first.
                Entorno.Sql("INSERT INTO contribuyentes1 ([RUT], [MAIL INTERCAMBIO]) VALUES ('20000001-1', 'uno@contribuyentes1.example')");
                Entorno.Sql("INSERT INTO contribuyentes2 ([RUT], [MAIL INTERCAMBIO]) VALUES ('20000001-1', 'uno@contribuyentes2.example')");
                Entorno.Sql("INSERT INTO contribuyentes2 ([RUT], [MAIL INTERCAMBIO]) VALUES ('10000002-7', 'dos@contribuyentes2.example')");
                Conf.Datos.CuentMailDest = "pruebas254@vigia.example";
                Aceptado(254, "20000001-1");
                // This run happens before Produccion is "SI", so folio 254 goes to CuentMailDest.
                // The later run does not overwrite its address.
                await new MailCli("10000001").Actualizar();
                Conf.Datos.Produccion = "SI";
                Aceptado(252, "20000001-1");
                Aceptado(253, "10000002-7");   // contribuyentes1 has it without mail; the SII has it too
                await new MailCli("10000001").Actualizar();

                Assert.Equal("uno@contribuyentes1.example", Envio(252)[1]);
                Assert.Equal("dos@contribuyentes2.example", Envio(253)[1]);
                Assert.Equal("pruebas254@vigia.example", Envio(254)[1]);
            }
            finally { Preparar(); }
        }

        [Fact]
        public async Task MailComEnviaElSobreYElPdfDelDocumentoAlCorreoComercial()
        {
            Preparar();
            Conf.Datos.Produccion = "SI";
            Entorno.Sql("DELETE FROM rentenorConf WHERE rut = 10000001");
            // The company's connection data is stored encrypted with Encrypter.Cifrar.
            Entorno.Sql("INSERT INTO rentenorConf (rut, identificador, clave) VALUES (10000001, @p0, @p1)", Encrypter.Cifrar("127.0.0.1,14331"), Encrypter.Cifrar("12345"));
            // Folio 260 is deleted first, so rerunning the test does not duplicate its header or
            // detail line.
            Entorno.SqlEn("PELDAREX_10000001", "DELETE FROM VenDocumentos WHERE tipo = 33 AND folio = 260");
            Entorno.SqlEn("PELDAREX_10000001", "DELETE FROM VenDetalle WHERE tipo = 33 AND folio = 260");
            Entorno.SqlEn("PELDAREX_10000001", "INSERT INTO VenDocumentos (tipo, folio, fecha, rut_cliente, razon_cliente, neto, exento, iva, total) VALUES (33, 260, '2026-11-12', '10000002-7', 'EMPRESA DOS SPA', 1000, 0, 190, 1190)");
            Entorno.SqlEn("PELDAREX_10000001", "INSERT INTO VenDetalle (tipo, folio, linea, descripcion, cantidad, precio, monto) VALUES (33, 260, 1, 'Asesoria contable 260', 1, 1000, 1000)");
            // 259 has no TipoDTE, so its envelope can't be built; the mails after it still go out.
            Entorno.InsertarDte("10000001", 33, 259, Fecha, 3, "1", Entorno.Cambiar(Entorno.Dte("10000001-9", 33, 259, Fecha, 1000, 0), "<TipoDTE>33</TipoDTE>", ""), "comercial@cliente260.example");
            Aceptado(260, "10000002-7", "comercial@cliente260.example");
            // The address has no "@", so 261 is expected to fail like an unknown receiver.
            Aceptado(261, "10000002-7", "sin arroba");

            // In this run, where 259 and 261 are not sent, Actualizar returns false.
            Assert.False(await new MailCom("10000001").Actualizar());

            var adjuntos = Entorno.Correo("comercial@cliente260.example", "T33F260");
            Assert.Contains("SignatureValue", adjuntos.Values.Single(a => a.Contains("<EnvioDTE")));
            string pdf = adjuntos["DTE-33-260.pdf"];
            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("Factura Electronica", pdf);      // the format in VenFormatos
            Assert.Contains("Avenida Principal 123", pdf);    // sp_Registro_Sel
            Assert.Contains("Asesoria contable 260", pdf);    // sp_VenPlantillaDocumentosWeb
            // envio_com ends up 0 for 259, 1 for 260 and 10 for 261.
            Assert.Equal(new object[] { 0, 1, 10 }, new[] { 259, 260, 261 }.Select(f => Envio(f)[3]).ToArray());
        }
    }
}
