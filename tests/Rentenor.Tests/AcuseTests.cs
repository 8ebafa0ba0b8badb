// ConsultorEstadoAcuse (the receiver's event from listarEventosHistDoc) and the hidden "Pruebas" button (ConsFechReceDTE_SII).
using System;
using System.Linq;
using PribeVo;
using Xunit;

namespace Rentenor.Tests
{
    /// <summary>
    /// Each test inserts type-33 invoices for a company, drives either one ConsultorEstadoAcuse
    /// cycle or the window's btnPrueba_Click, and reads back the columns that it writes in that
    /// company's xmlventas_&lt;rut&gt; table.
    /// </summary>
    public class AcuseTests
    {
        static object Valor(string rut, string columna, int folio) => Entorno.Sql("SELECT " + columna + " FROM xmlventas_" + rut + " WHERE tipo_sii = 33 AND numdoc = @p0", folio);

        /// <summary>
        /// The estado is the value that decides which rows are queried:
        /// SoloSePreguntaPorLosDocumentosAceptados shows that only 3 and 4 are.
        /// </summary>
        static void Factura(Suscriptor empresa, int folio, int estado) =>
            Entorno.InsertarDte(empresa.Rut, 33, folio, DateTime.Today, estado, "1", Entorno.Dte(empresa.Rut_DV, 33, folio, DateTime.Today, 1000, 0));

        static void Recibido(Suscriptor empresa, int folio) => Entorno.Subir(Entorno.Sobre(empresa, Entorno.Dte(empresa.Rut_DV, 33, folio, DateTime.Today, 1000, 0)), empresa);

        /// <summary>
        /// Iniciar runs Actualizar on the test's context, so its continuations queue there. Esperar
        /// then pumps them until the task completes and rethrows any exception it ended with.
        /// </summary>
        static void PasarCiclo(Suscriptor empresa) => Entorno.Esperar(Entorno.Iniciar(() => new ConsultorEstadoAcuse(empresa.Rut, empresa.DV).Actualizar()));

        [Fact]
        public void RegistraElEventoDelReceptorYVuelveAPreguntarPorElQueNoTiene()
        {
            var empresa = Entorno.Empresa("10000001", "9");
            Entorno.Configurar(5, empresa);
            Entorno.Vaciar("10000001");
            Factura(empresa, 100, 3);
            Factura(empresa, 101, 3);
            Entorno.RegistrarEvento("10000001", "9", 33, 100, "ERM");
            Entorno.RegistrarEvento("10000001", "9", 33, 100, "ACD");   // the latest of the history

            // Folio 100 has two events, and the row must keep the latest, ACD. Folio 101 has none
            // yet, so it stays NULL.
            PasarCiclo(empresa);
            Assert.Equal("ACD", Valor("10000001", "estado_acuse", 100));
            Assert.StartsWith("Acepta Contenido del Documento (" + DateTime.Today.ToString("yyyy-MM-dd"), (string)Valor("10000001", "motivo_acuse", 100));
            Assert.Equal(DBNull.Value, Valor("10000001", "estado_acuse", 101));

            // The new event for 101 is picked up on the next cycle, which shows that rows still
            // without an acuse are asked about again.
            Entorno.RegistrarEvento("10000001", "9", 33, 101, "RCD");
            PasarCiclo(empresa);
            Assert.Equal("RCD", Valor("10000001", "estado_acuse", 101));
            Assert.StartsWith("Reclamo al Contenido del Documento (", (string)Valor("10000001", "motivo_acuse", 101));
        }

        [Fact]
        public void SoloSePreguntaPorLosDocumentosAceptados()
        {
            var empresa = Entorno.Empresa("10000001", "9");
            Entorno.Configurar(5, empresa);
            Entorno.Vaciar("10000001");
            // Folios 111 to 115 get estados 1 to 5, each with an ERM event registered.
            for (int estado = 1; estado <= 5; estado++)
            {
                Factura(empresa, 110 + estado, estado);
                Entorno.RegistrarEvento("10000001", "9", 33, 110 + estado, "ERM");
            }

            PasarCiclo(empresa);
            // Only folios 113 and 114, with estados 3 and 4, are expected to receive ERM. The
            // others stay NULL even though the SII has an event for them.
            Assert.Equal(new object[] { DBNull.Value, DBNull.Value, "ERM", "ERM", DBNull.Value },
                new[] { 1, 2, 3, 4, 5 }.Select(e => Valor("10000001", "estado_acuse", 110 + e)).ToArray());
        }

        [Fact]
        public void PruebasRegistraLaFechaEnQueElSIIRecibioCadaDocumentoAceptado()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                var lineas = Entorno.Escuchar();
                var uno = Entorno.Empresa("10000001", "9");
                var dos = Entorno.Empresa("10000002", "7");
                Entorno.Configurar(5, uno, dos);
                Entorno.Vaciar("10000001");
                Entorno.Vaciar("10000002");
                Factura(uno, 120, 3);
                Factura(uno, 121, 4);
                Factura(uno, 122, 2);
                Factura(dos, 123, 3);
                // The stored reception time must fall between antes, a second before the uploads,
                // and despues, right after them.
                DateTime antes = DateTime.Now.AddSeconds(-1);
                Recibido(uno, 120);
                Recibido(uno, 122);
                Recibido(dos, 123);
                DateTime despues = DateTime.Now;

                Entorno.Pulsar(ventana, "btnPrueba_Click", null);
                // The dates are read only after the log shows the second company's document 33-123
                // once.
                Entorno.EsperarQue(() => Entorno.Veces(lineas, "DTE 33-123") == 1);
                Assert.InRange((DateTime)Valor("10000001", "fecha_recepcion_sii", 120), antes, despues);
                Assert.InRange((DateTime)Valor("10000002", "fecha_recepcion_sii", 123), antes, despues);
                // 121 was never sent to the SII; 122 was, but is not accepted.
                Assert.Equal(DBNull.Value, Valor("10000001", "fecha_recepcion_sii", 121));
                Assert.Equal(DBNull.Value, Valor("10000001", "fecha_recepcion_sii", 122));
            }
            finally { Entorno.Cerrar(ventana); }
        }
    }
}
