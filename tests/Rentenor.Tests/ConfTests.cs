// Settings saved through Conf come back through Conf.Inicializar, encrypted on disk.
using System.IO;
using PribeVo.Configuraciones;
using Xunit;

namespace Rentenor.Tests
{
    public class ConfTests
    {
        [Fact]
        public void LoGuardadoVuelveAlInicializarLaInstancia()
        {
            Entorno.Configurar(7, Entorno.Empresa("10000001", "9", "SI"));
            Conf.Datos.NombInst = "Sucursal Norte";
            Conf.Guardar();

            Conf.Inicializar(1);
            Assert.Equal("...", Conf.Datos.NombInst);
            Conf.Inicializar(7);

            Assert.Equal("Sucursal Norte", Conf.Datos.NombInst);
            Assert.Equal(Entorno.Cnx(), Conf.Datos.CnxRCOF);
            Assert.Equal("SI", Assert.Single(Conf.Datos.Empresas).EmiteRCOF);
            Assert.True(Conf.Datos.DatosOK);
            string archivo = File.ReadAllText(Path.Combine(Conf.uriRaiz.LocalPath, "Configuracion.dat"));
            Assert.DoesNotContain("Sucursal Norte", archivo);
        }
    }
}
