// Iniciar / Detener and the instance's flag in rentenorStatus read by DebugMode, through the main window's button.
using System;
using System.Windows.Forms;
using PribeVo.Configuraciones;
using Xunit;

namespace Rentenor.Tests
{
    /// <summary>
    /// Each test opens the main window, drives btnPrinIniciar_Click, and checks the button's text,
    /// the worker lines in the log and the instance's row in rentenorStatus.
    /// </summary>
    public class CicloTests
    {
        const string Acuse1 = "Acuse: Consultando acuse de recibo de la empresa 10000001.";
        const string Acuse2 = "Acuse: Consultando acuse de recibo de la empresa 10000002.";
        const string MailCom1 = "MailCom: Consultando DTE a enviar por correo desde la empresa 10000001.";
        // The line that each of the per-company workers, and only it, logs when the cycle starts it.
        static readonly string[] Trabajadores =
        {
            "Acuse: Consultando acuse de recibo de la empresa {0}.", "Cons: Consultando estado DTE de la empresa {0}.",
            "ReenvioBoletas: Consultando boletas a reenviar de la empresa {0}.", "GeneradorRCOF: Consultando fecha contable a generar RCOF del {0}.",
            "EnviadorRCOF: Consultando RCOF a enviar de la empresa {0}.", "ConsEstadoRCOF: Consultando estado RCOF de la empresa {0}.",
            "MailCli: Consultando DTE a enviar por correo desde la empresa {0}.", "MailCom: Consultando DTE a enviar por correo desde la empresa {0}.",
        };
        /// <summary>
        /// Logged once per pass, after every company has been run, when the cycle starts waiting
        /// TiemCicl before the next pass.
        /// </summary>
        const string Espera = "Tiempo de espera para reiniciar el ciclo.";

        static object Bandera(int instancia, string columna) => Entorno.Sql("SELECT " + columna + " FROM rentenorStatus WHERE instancia = @p0", instancia);

        /// <summary>
        /// consultasGeneralesFecha is cleared as well, so any date found afterwards must have been
        /// written by the cycle under test.
        /// </summary>
        static void Bandera(int instancia, int valor) => Entorno.Sql("UPDATE rentenorStatus SET ConsultasGeneralesDetener = @p1, consultasGeneralesFecha = NULL WHERE instancia = @p0", instancia, valor);

        [Fact]
        public void ConLaConfiguracionSinValidarIniciarPreguntaYNoArrancaSiSeRehusa()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                var boton = Entorno.Control<Button>(ventana, "btnPrinIniciar");
                // Contestar answers the question with No and returns the texts shown. The
                // configuration is not validated first, so the question appears, and refusing
                // leaves the button at Iniciar.
                var mostrados = Entorno.Contestar(() => Entorno.Invocar(ventana, "btnPrinIniciar_Click", boton, EventArgs.Empty), DialogResult.No);
                Assert.Equal(new[] { "Hubieron problemas para validar datos configuracion. Desea continuar?" }, mostrados);
                Assert.Equal("Iniciar", boton.Text);
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void IniciarRecorreLasEmpresasEsperaYRepiteHastaDetenerEntreEmpresas()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                var lineas = Entorno.Escuchar();
                Entorno.Configurar(4, Entorno.Empresa("10000001", "9", "SI"), Entorno.Empresa("10000002", "7", "SI"));
                Conf.Datos.TiemCicl = "1000";
                Assert.True(Conf.Datos.Validar());
                Entorno.Vaciar("10000001");
                Entorno.Vaciar("10000002");
                // Flag 0 lets the cycle run the companies. With 1 or 2 it only waits, as the third
                // test shows.
                Bandera(4, 0);
                var boton = Entorno.Control<Button>(ventana, "btnPrinIniciar");
                DateTime antes = DateTime.Now.AddSeconds(-1);

                Entorno.Pulsar(ventana, "btnPrinIniciar_Click", boton);
                // The text changes before any worker line is awaited, so it is set within the
                // click's synchronous part.
                Assert.Equal("Detener", boton.Text);
                // The first pass runs every worker for both companies, waits TiemCicl ms, and the second begins.
                Entorno.EsperarQue(() => Entorno.Veces(lineas, Espera) == 1);
                foreach (string rut in new[] { "10000001", "10000002" })
                    foreach (string linea in Trabajadores)
                        Assert.True(Entorno.Veces(lineas, string.Format(linea, rut)) == 1, string.Format(linea, rut));
                var espera = System.Diagnostics.Stopwatch.StartNew();
                // Acuse1 appearing a second time marks the start of the second pass. The stopwatch
                // covers the wait between the passes.
                Entorno.EsperarQue(() => Entorno.Veces(lineas, Acuse1) == 2);
                Assert.True(espera.ElapsedMilliseconds >= 950, espera.ElapsedMilliseconds + " ms");
                // At this point the second pass has not reached the second company.
                Assert.Equal(1, Entorno.Veces(lineas, Acuse2));
                Assert.Equal(1, Entorno.Veces(lineas, Espera));
                // The first pass stamped consultasGeneralesFecha, which Bandera had set to NULL
                // before the click.
                Assert.InRange((DateTime)Bandera(4, "consultasGeneralesFecha"), antes, DateTime.Now);

                // Clicking while the cycle runs shows Deteniendo until the company in progress
                // finishes its workers.
                Entorno.Pulsar(ventana, "btnPrinIniciar_Click", boton);
                Assert.Equal("Deteniendo", boton.Text);
                Entorno.EsperarQue(() => boton.Text == "Iniciar");
                Assert.Contains(lineas, l => l.Contains("Actualización detenida."));
                // The company in progress finished its workers; the next one was not started.
                Assert.Equal(2, Entorno.Veces(lineas, MailCom1));
                Assert.Equal(1, Entorno.Veces(lineas, Acuse2));
            }
            finally { Parar(ventana); }
        }

        [Fact]
        public void ConBanderaUnoODosElCicloSoloEsperaYConOtroValorRecorreSinFecha()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                var lineas = Entorno.Escuchar();
                Entorno.Configurar(5, Entorno.Empresa("10000001", "9"));
                Assert.True(Conf.Datos.Validar());
                Entorno.Vaciar("10000001");
                // Flag 1: the first pass changes it to 2, and both values make a pass only wait.
                Bandera(5, 1);

                Entorno.Pulsar(ventana, "btnPrinIniciar_Click", Entorno.Control<Button>(ventana, "btnPrinIniciar"));
                // First pass read 1 and wrote 2, second pass read 2: both only waited.
                Entorno.EsperarQue(() => Entorno.Veces(lineas, Espera) == 2);
                Assert.Equal(0, Entorno.Veces(lineas, Acuse1));
                Assert.Equal(2L, Convert.ToInt64(Bandera(5, "ConsultasGeneralesDetener")));

                // With 3 the next pass runs the company again, yet it leaves
                // consultasGeneralesFecha NULL, unlike the flag 0 run in the previous test.
                Entorno.Sql("UPDATE rentenorStatus SET ConsultasGeneralesDetener = 3 WHERE instancia = 5");
                Entorno.EsperarQue(() => Entorno.Veces(lineas, MailCom1) == 1);
                Assert.Equal(DBNull.Value, Bandera(5, "consultasGeneralesFecha"));
            }
            finally
            {
                Parar(ventana);
                // Instance 5 is set back to flag 0, since AcuseTests configures the same instance.
                Bandera(5, 0);
            }
        }

        /// <summary>
        /// Used in finally blocks so that a failed assert does not leave the cycle running. It
        /// clicks only when the button says Detener, then waits for Iniciar before closing the
        /// window.
        /// </summary>
        static void Parar(Form ventana)
        {
            var boton = Entorno.Control<Button>(ventana, "btnPrinIniciar");
            if (boton.Text == "Detener") Entorno.Pulsar(ventana, "btnPrinIniciar_Click", boton);
            Entorno.EsperarQue(() => boton.Text == "Iniciar");
            Entorno.Cerrar(ventana);
        }
    }
}
