// ConsultorEnviosFacturas (invoice status) and ReenvioBoletas (boleta resend), each worker as the cycle starts it.
using System;
using System.Threading.Tasks;
using PribeVo;
using Xunit;

namespace Rentenor.Tests
{
    public class TrabajadoresTests
    {
        static readonly DateTime Fecha = new DateTime(2026, 11, 10);
        static readonly Suscriptor Uno = Entorno.Empresa("10000001", "9", "SI");
        static readonly Suscriptor Dos = Entorno.Empresa("10000002", "7");

        static byte[] Pendiente(int tipo, int folio, Func<byte[], object> trackid, int neto = 1000)
        {
            byte[] dte = Entorno.Dte("10000001-9", tipo, folio, Fecha, neto, 0);
            Entorno.InsertarDte("10000001", tipo, folio, Fecha, 2, trackid(dte).ToString(), dte);
            return dte;
        }

        static object[] Estado(int tipo, int folio) =>
            Entorno.Fila("SELECT estado_sii, motivo_sii FROM xmlventas_10000001 WHERE tipo_sii = @p0 AND numdoc = @p1", tipo, folio);

        [Fact]
        public async Task UnaFacturaPendienteRecibeElVeredictoDelSii()
        {
            Entorno.Configurar(6, Uno);
            Entorno.Vaciar("10000001");
            Pendiente(33, 200, dte => Entorno.Subir(Entorno.Sobre(Uno, dte), Uno));

            await new ConsultorEnviosFacturas("10000001").Actualizar();

            Assert.Equal(new object[] { 3, "Envio Procesado | DTE aceptado sin reparos." }, Estado(33, 200));
        }

        [Fact]
        public async Task ElVeredictoSigueElEstadoDelEnvioYSusCuentas()
        {
            Entorno.Configurar(6, Uno);
            Entorno.Vaciar("10000001");
            // The stand-in counts a negative MntTotal as RECHAZADOS.
            Pendiente(33, 201, dte => Entorno.Subir(Entorno.Sobre(Uno, dte), Uno), -1000);
            // RFR: the signed SetDTE was altered after signing.
            Pendiente(33, 202, dte => Entorno.Subir(Entorno.Cambiar(Entorno.Sobre(Uno, dte), "EMPRESA EMISORA", "EMPRESA ALTERADA"), Uno));
            // RCT: the Caratula names another issuer than the company that uploads it.
            Pendiente(33, 203, dte => Entorno.Subir(Entorno.Sobre(Dos, dte), Uno));
            // -11: a track id the SII does not know keeps the document pending.
            Pendiente(33, 204, dte => 1);
            // REPAROS: the VAT is not 19% of MntNeto.
            Pendiente(33, 206, dte => Entorno.Subir(Entorno.Sobre(Uno, Entorno.Cambiar(dte, "<IVA>190<", "<IVA>200<")), Uno));
            // Boletas are not asked for here, even with an accepted envelope.
            Pendiente(39, 205, dte => Entorno.Subir(Entorno.Sobre(Uno, dte), Uno));

            await new ConsultorEnviosFacturas("10000001").Actualizar();

            Assert.Equal(new object[] { 5, "Envio Procesado | DTE rechazado." }, Estado(33, 201));
            Assert.Equal(new object[] { 5, "Rechazado por Error en Firma | " }, Estado(33, 202));
            Assert.Equal(new object[] { 5, "Rechazado por Error en Caratula | " }, Estado(33, 203));
            Assert.Equal(new object[] { 2, "Error: TrackId no existe | " }, Estado(33, 204));
            Assert.Equal(new object[] { 4, "Envio Procesado | DTE aceptado con reparos." }, Estado(33, 206));
            Assert.Equal(new object[] { 2, DBNull.Value }, Estado(39, 205));
        }

        [Fact]
        public async Task UnaBoletaSinTrackIdSeEmpaquetaYSeEnvia()
        {
            Entorno.Configurar(6, Uno, Entorno.Empresa("10000008", "K"));
            Entorno.Vaciar("10000001");
            Entorno.InsertarDte("10000001", 39, 210, Fecha, 1, "-1", Entorno.Dte("10000001-9", 39, 210, Fecha, 1000, 0));
            Entorno.Silenciar();
            var log = Entorno.Escuchar();

            await new ReenvioBoletas("10000001").Actualizar();
            await new ReenvioBoletas("10000008").Actualizar();

            var fila = Entorno.Fila("SELECT trackid, estado_sii, envioDTEID, motivo_sii FROM xmlventas_10000001 WHERE tipo_sii = 39 AND numdoc = 210");
            Assert.True(long.Parse((string)fila[0]) > 0);
            Assert.Equal(2, fila[1]);
            Assert.StartsWith("SetDoc39F210T", (string)fila[2]);
            Assert.Equal("Envio recibido por el SII", fila[3]);
            // A company outside the class's list is not even looked up.
            Assert.DoesNotContain(log, l => l.Contains("10000008"));
            Entorno.Silenciar();
        }
    }
}
