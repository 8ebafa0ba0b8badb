// Start and the instance selector, through the main window as the program opens it.
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace Rentenor.Tests
{
    public class VentanaTests
    {
        [Fact]
        public void AlAbrirCargaLaInstanciaCeroYRegistraSuValidacion()
        {
            // No Configurar precedes this, so the window starts on instance 0 and writes its
            // validation lines to rtbPrinLog.
            var ventana = Entorno.AbrirVentana();
            try
            {
                string log = Entorno.Control<RichTextBox>(ventana, "rtbPrinLog").Text;
                Assert.StartsWith("Vigía(Consultas Acuse Recibo) - ", ventana.Text);
                Assert.Contains("Instancia(0): Iniciando validación de parámetros.", log);
                // Instance 0's sales connection fails validation, yet the cycle time still
                // validates.
                Assert.Contains("Error en la cadena de conexión ventas.", log);
                Assert.Contains("Tiempo entre ciclos validado correctamente.", log);
                Assert.Equal(0, PribeVo.Configuraciones.Conf.instancia);
                Assert.Equal("NombInst", Entorno.Control<DataGridView>(ventana, "dgvConfParam")[0, 0].Value);
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void UnaClaveDeCorreoErroneaSeRegistraEnSegundosAlElegirLaInstancia()
        {
            // Instance 7 is saved with a wrong mail password before the window opens, so choosing
            // it loads that setting.
            Entorno.Configurar(7);
            PribeVo.Configuraciones.Conf.Datos.ClaveMail = "clave-erronea";
            PribeVo.Configuraciones.Conf.Guardar();
            var ventana = Entorno.AbrirVentana();
            try
            {
                // The listener is attached after AbrirVentana has silenced the old ones, so it
                // hears only lines from the selection.
                var lineas = Entorno.Escuchar();
                var reloj = Stopwatch.StartNew();
                Entorno.Control<ComboBox>(ventana, "cmbConfInstancias").SelectedIndex = 7;
                // The selection setter returns only after validation, so elapsed time bounds the
                // mail check to 10 seconds.
                Assert.InRange(reloj.ElapsedMilliseconds, 0, 10000);
                Assert.Contains(lineas, l => l.Contains("Error de validación de cuenta de correo."));
                Assert.Contains(lineas, l => l.Contains("Tiempo entre ciclos validado correctamente."));
            }
            finally { Entorno.Cerrar(ventana); }
        }
    }
}
