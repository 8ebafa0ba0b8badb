// Job 1 (start), through the main window as the program opens it.
using System.Windows.Forms;
using Xunit;

namespace Rentenor.Tests
{
    public class VentanaTests
    {
        [Fact]
        public void AlAbrirCargaLaInstanciaCeroYRegistraSuValidacion()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                string log = Entorno.Control<RichTextBox>(ventana, "rtbPrinLog").Text;
                Assert.StartsWith("Vigía(Consultas Acuse Recibo) - ", ventana.Text);
                Assert.Contains("Instancia(0): Iniciando validación de parámetros.", log);
                Assert.Contains("Error en la cadena de conexión ventas.", log);
                Assert.Contains("Tiempo entre ciclos validado correctamente.", log);
                Assert.Equal(0, PribeVo.Configuraciones.Conf.instancia);
                Assert.Equal("NombInst", Entorno.Control<DataGridView>(ventana, "dgvConfParam")[0, 0].Value);
            }
            finally { Entorno.Cerrar(ventana); }
        }
    }
}
