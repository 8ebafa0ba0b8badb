// Log pane, configuration tab, its wizards, Guardar, help and layout, through FrmMenuPrincipal as a user drives it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PribeVo.Configuraciones;
using Rentenor.MasterLogs;
using Xunit;

namespace Rentenor.Tests
{
    /// <summary>
    /// Every test opens its own window and closes it in finally. Handlers are invoked by name, and
    /// their dialogs are answered through Contestar.
    /// </summary>
    public class ConfiguracionTests
    {
        /// <summary>
        /// This is the reply typed into the prompt that selecting tpConfiguraciones opens. A test
        /// passing it expects no message back.
        /// </summary>
        const string Clave = "<CLAVE_CONFIGURACION>";

        /// <summary>
        /// The handler gets (null, EventArgs.Empty), and its dialogs consume respuestas in order. A
        /// single null argument makes respuestas itself null, which Contestar turns into one null
        /// reply that cancels the first dialog.
        /// </summary>
        static List<string> Clic(Form ventana, string manejador, params object[] respuestas)
        {
            return Entorno.Contestar(() => Entorno.Invocar(ventana, manejador, null, EventArgs.Empty), respuestas);
        }

        /// <summary>
        /// The grid indexer takes [column, row]. In dgvConfParam, column 2 holds the values.
        /// </summary>
        static DataGridView Grilla(Form ventana, string nombre) => Entorno.Control<DataGridView>(ventana, nombre);

        [Fact]
        public void ElRegistroMuestraInstanciaYHoraYLimpiarLoBorra()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                // The instance number set here is the one the log prefix shows.
                Entorno.Configurar(2);
                var log = Entorno.Control<RichTextBox>(ventana, "rtbPrinLog");
                MasterLog.Agregar("Linea de prueba del registro", false);

                // The last matching line is taken, in case the pane already holds earlier lines.
                string linea = log.Lines.Last(l => l.Contains("Linea de prueba del registro"));
                Assert.StartsWith("→Instancia(2): Linea de prueba del registro ", linea);
                // The hour is expected 80 characters after the prefix. The prefix "→Instancia(2):
                // " is 15 characters long, so parsing starts at index 95.
                DateTime hora = DateTime.Parse(linea.Substring("→Instancia(2): ".Length + 80));
                // The hour is local time and must fall within the five seconds before the
                // assertion.
                Assert.InRange(hora, DateTime.Now.AddSeconds(-5), DateTime.Now);

                // After this menu item is clicked, the pane must be completely empty.
                Entorno.Control<ToolStripMenuItem>(ventana, "toolStripMenuItem1").PerformClick();
                Assert.Equal("", log.Text);
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void LaClaveAbreConfiguracionesConLasGrillasDeLaInstancia()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                // NombInst is set on Conf.Datos before the tab opens. The grid therefore shows the
                // configuration as it is in memory at that moment.
                Entorno.Configurar(2, Entorno.Empresa("10000002", "7"));
                Conf.Datos.NombInst = "Sucursal Dos";
                var pestanas = Entorno.Control<TabControl>(ventana, "tcPrincipal");

                // An empty result means the key was accepted and no message box appeared.
                Assert.Empty(Entorno.Contestar(() => pestanas.SelectedTab = Entorno.Control<TabPage>(ventana, "tpConfiguraciones"), Clave));

                Assert.Equal("tpConfiguraciones", pestanas.SelectedTab.Name);
                // Row 0 of dgvConfParam holds the instance name. Column 0 of dgvConfSusc holds the
                // company's RUT.
                Assert.Equal("Sucursal Dos", Grilla(ventana, "dgvConfParam")[2, 0].Value);
                Assert.Equal("10000002", Grilla(ventana, "dgvConfSusc")[0, 0].Value);
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void ClaveErroneaCancelarOCicloEnMarchaNoAbrenConfiguraciones()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                Entorno.Configurar(2);
                var pestanas = Entorno.Control<TabControl>(ventana, "tcPrincipal");
                Action abrir = () => pestanas.SelectedTab = Entorno.Control<TabPage>(ventana, "tpConfiguraciones");
                var lineas = Entorno.Escuchar();

                // Neither a wrong key nor a cancel shows a message box. Each one writes one "Clave
                // incorrecta ó cancelado." line, so two are counted.
                Assert.Empty(Entorno.Contestar(abrir, "clave-erronea"));
                // Here the lone null becomes a single null reply, which cancels the key prompt.
                Assert.Empty(Entorno.Contestar(abrir, null));
                Assert.Equal(2, lineas.Count(l => l.Contains("Clave incorrecta ó cancelado.")));
                Assert.Equal("tpPrincipal", pestanas.SelectedTab.Name);

                // In the state the running cycle sets (button "Detener") the key is not even asked. The state is set
                // directly: under Mono the cycle's awaits return to the first thread that made a window, not this one.
                Entorno.Invocar(ventana, "Estado", Enum.Parse(ventana.GetType().GetNestedType("EnumEstado", BindingFlags.NonPublic), "Actualizando"));
                // The Actualizando state is what changes the start button's text to "Detener".
                Assert.Equal("Detener", Entorno.Control<Button>(ventana, "btnPrinIniciar").Text);
                // No replies are given here. A key prompt would have been recorded as "(sin
                // respuesta) …", so a single message proves only the message box opened.
                Assert.Equal(new[] { "No es posible, mientras este activo el proceso de actualización." }, Entorno.Contestar(abrir));
                Assert.Equal("tpPrincipal", pestanas.SelectedTab.Name);
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void AgregarCertificadoLlenaRutaYClaveSoloConLaClaveCorrecta()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                var grilla = Grilla(ventana, "dgvConfParam");
                object ruta = grilla[2, 1].Value, clave = grilla[2, 2].Value;
                // With the wrong key "9999", the message appears and rows 1 (path) and 2 (key)
                // keep their earlier values.
                Assert.Equal(new[] { "Ocurrieron problemas para cargar el certificado, verifique la contraseña y/o extensión del archivo. Ej. (*.pfx)" },
                    Clic(ventana, "btnConfAgregarCert_Click", Entorno.ElegirArchivo(Entorno.Certificado), "9999"));
                Assert.Equal(new[] { ruta, clave }, new[] { grilla[2, 1].Value, grilla[2, 2].Value });

                // The two replies are used in order: ElegirArchivo answers the file dialog, then
                // the string is typed into the key prompt.
                Assert.Empty(Clic(ventana, "btnConfAgregarCert_Click", Entorno.ElegirArchivo(Entorno.Certificado), Entorno.ClaveCertificado));
                Assert.Equal(Entorno.Certificado, grilla[2, 1].Value);
                Assert.Equal(Entorno.ClaveCertificado, grilla[2, 2].Value);
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void AgregarConexionesPoneLaCadenaComprobadaEnLaFilaDeLaOpcion()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                // The replies are the option, server, database, user and password. Option 4 ends
                // up in row 6, and the stored string must equal Entorno.Cnx().
                Assert.Empty(Clic(ventana, "btnAgregarConexiones_Click", "4", "127.0.0.1,14331", "facturas", "sa", "12345"));
                Assert.Equal(Entorno.Cnx(), Grilla(ventana, "dgvConfParam")[2, 6].Value);
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void AgregarConexionesRechazaOpcionFueraDeRangoYComprobacionFallida()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                var grilla = Grilla(ventana, "dgvConfParam");
                // Column 2 of every row is captured here, so a partial write would show up below.
                var antes = grilla.Rows.Cast<DataGridViewRow>().Select(f => f.Cells[2].Value).ToArray();
                // "17" is rejected after the first prompt. Any further reply would be left unused
                // and make Contestar throw.
                Assert.Equal(new[] { "Seleccion no valida" }, Clic(ventana, "btnAgregarConexiones_Click", "17"));
                Assert.Equal(new[] { "Seleccion no valida" }, Clic(ventana, "btnAgregarConexiones_Click", null));
                // With option 5 all five replies are used, and only the final check fails.
                Assert.Equal(new[] { "Error en la comprobacion por favor intente nuevamente" },
                    Clic(ventana, "btnAgregarConexiones_Click", "5", "127.0.0.1,14331", "facturas", "sa", "clave-erronea"));
                Assert.Equal(antes, grilla.Rows.Cast<DataGridViewRow>().Select(f => f.Cells[2].Value));
            }
            finally { Entorno.Cerrar(ventana); }
        }

        /// <summary>
        /// A reply for ayuSuscriptores: notes its list, picks the company, notes the name shown and presses Agregar
        /// (when the choice did not close the dialog).
        /// </summary>
        static Action<Form> Elegir(string rut, List<string> vistos)
        {
            return dialogo =>
            {
                var lista = Entorno.Control<ComboBox>(dialogo, "cmbSuscriptores");
                // The items are recorded before the choice, so the list's first entry
                // ("Seleccione" in these tests) lands at index 0.
                vistos.AddRange(lista.Items.Cast<object>().Select(o => o.ToString()));
                lista.SelectedItem = rut;
                if (!dialogo.Visible) return;
                // The description is read after the choice, so it names the chosen company. The
                // tests compare it through vistos.Last().
                vistos.Add(Entorno.Control<TextBox>(dialogo, "tbxDescripcion").Text);
                Entorno.Control<Button>(dialogo, "btnAceptar").PerformClick();
            };
        }

        [Fact]
        public void AgregarSuscriptorListaLasEmpresasYAgregaLaElegida()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                Entorno.Configurar(2);
                var vistos = new List<string>();
                // Elegir is the only reply and handles the whole ayuSuscriptores dialog. An empty
                // result means no message box appeared.
                Assert.Empty(Clic(ventana, "btnConfAgregarSuscriptor_Click", Elegir("10000002", vistos)));

                Assert.Equal("Seleccione", vistos[0]);
                Assert.Contains("10000001", vistos);
                Assert.Equal("EMPRESA DOS SPA", vistos.Last());
                var fila = Grilla(ventana, "dgvConfSusc").Rows[0];
                // The resolution number comes back as the int 80 and the date as a short-date
                // string, and the last column reads "NO".
                Assert.Equal(new object[] { "10000002", "7", "EMPRESA DOS SPA", 80, new DateTime(2014, 8, 22).ToShortDateString(), "NO" },
                    fila.Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray());
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void AgregarSuscriptorBuscaEnContribuyentes2YRechazaDesconocidaOSinElegir()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                Entorno.Configurar(2);
                Entorno.Sql("CREATE TABLE xmlVentas_10000003 (numdoc int)");   // the prefix as the LIKE finds it, capitalised
                var vistos = new List<string>();
                // The company has a sales table but is not in contribuyentes2, so it is refused
                // with this message.
                Assert.Equal(new[] { "La empresa no se encuentra en la lista de contribuyentes" },
                    Clic(ventana, "btnConfAgregarSuscriptor_Click", Elegir("10000003", vistos)));

                // Listed without its resolution: Agregar is refused as if nothing were chosen.
                Entorno.Sql("INSERT INTO contribuyentes2 ([RUT], [RAZON SOCIAL]) VALUES ('10000003-5', 'EMPRESA TRES LTDA')");
                // Aceptar is pressed with nothing valid chosen, and its message is recorded.
                // Cancelar then closes the dialog so the handler returns.
                Action<Form> sinElegir = d => { Entorno.Control<Button>(d, "btnAceptar").PerformClick(); Entorno.Control<Button>(d, "btnCancelar").PerformClick(); };
                Action<Form> sinResolucion = d => { Entorno.Control<ComboBox>(d, "cmbSuscriptores").SelectedItem = "10000003"; sinElegir(d); };
                Assert.Equal(new[] { "Debe seleccionar una opción" }, Clic(ventana, "btnConfAgregarSuscriptor_Click", sinResolucion));

                // Once the resolution number and date are filled in, the same company is accepted.
                Entorno.Sql("UPDATE contribuyentes2 SET [NUMERO RESOLUCION] = 90, [FECHA RESOLUCION] = '2015-01-02' WHERE [RUT] = '10000003-5'");
                Assert.Empty(Clic(ventana, "btnConfAgregarSuscriptor_Click", Elegir("10000003", vistos)));
                Assert.Equal("EMPRESA TRES LTDA", vistos.Last());

                Assert.Equal(new[] { "Debe seleccionar una opción" }, Clic(ventana, "btnConfAgregarSuscriptor_Click", sinElegir));

                var grilla = Grilla(ventana, "dgvConfSusc");
                // Only one real row is counted, which shows the three refused attempts added
                // nothing.
                Assert.Equal(1, grilla.Rows.Cast<DataGridViewRow>().Count(f => !f.IsNewRow));
                // The resolution is 90, as set by the UPDATE. Only the first four cells are
                // compared.
                Assert.Equal(new object[] { "10000003", "5", "EMPRESA TRES LTDA", 90 }, grilla.Rows[0].Cells.Cast<DataGridViewCell>().Take(4).Select(c => c.Value).ToArray());
            }
            finally
            {
                // Dropping the table and deleting the contribuyentes2 row puts back the list the
                // other tests expect.
                Entorno.Cerrar(ventana);
                Entorno.Sql("DROP TABLE xmlventas_10000003");
                Entorno.Sql("DELETE FROM contribuyentes2 WHERE [RUT] = '10000003-5'");
            }
        }

        [Fact]
        public void GuardarConservaAmbasGrillasAlCambiarInstanciaYAlReiniciar()
        {
            Entorno.Configurar(3);
            // Both instances are configured, and instance 2 is configured last.
            Entorno.Configurar(2);
            var ventana = Entorno.AbrirVentana();
            try
            {
                var instancias = Entorno.Control<ComboBox>(ventana, "cmbConfInstancias");
                // Here the combo index equals the instance number: index 2 is instance 2 and index
                // 3 is instance 3.
                instancias.SelectedIndex = 2;
                Grilla(ventana, "dgvConfParam")[2, 0].Value = "Sucursal Dos";
                Grilla(ventana, "dgvConfParam")[2, 17].Value = "700";
                Grilla(ventana, "dgvConfSusc").Rows.Add("10000002", "7", "EMPRESA DOS SPA", "80", new DateTime(2014, 8, 22).ToShortDateString(), "SI");
                // Guardar is called with no replies, and no message box is expected.
                Assert.Empty(Clic(ventana, "btnConfGuar_Click"));
                // The saved file does not hold the instance name as plain text.
                Assert.DoesNotContain("Sucursal Dos", File.ReadAllText(Path.Combine(Conf.uriRaiz.LocalPath, "Configuracion.dat")));

                instancias.SelectedIndex = 3;
                // Instance 3 shows its own values, with "..." as its name and no subscribers.
                // Switching back must restore what Guardar kept for instance 2.
                Assert.Equal("...", Grilla(ventana, "dgvConfParam")[2, 0].Value);
                Assert.Equal(0, Grilla(ventana, "dgvConfSusc").Rows.Cast<DataGridViewRow>().Count(f => !f.IsNewRow));
                instancias.SelectedIndex = 2;
                Assert.Equal("Sucursal Dos", Grilla(ventana, "dgvConfParam")[2, 0].Value);
            }
            finally { Entorno.Cerrar(ventana); }

            // A new window has to read back what was saved.
            ventana = Entorno.AbrirVentana();
            try
            {
                Entorno.Control<ComboBox>(ventana, "cmbConfInstancias").SelectedIndex = 2;
                Assert.Equal("Sucursal Dos", Grilla(ventana, "dgvConfParam")[2, 0].Value);
                Assert.Equal("700", Grilla(ventana, "dgvConfParam")[2, 17].Value);
                // The "80" entered as text comes back as the int 80 after the reload.
                Assert.Equal(new object[] { "10000002", "7", "EMPRESA DOS SPA", 80, new DateTime(2014, 8, 22).ToShortDateString(), "SI" },
                    Grilla(ventana, "dgvConfSusc").Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray());
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void AyudaMuestraSuTextoEIrAPrincipalVuelve()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                var pestanas = Entorno.Control<TabControl>(ventana, "tcPrincipal");
                Assert.Empty(Entorno.Contestar(() => pestanas.SelectedTab = Entorno.Control<TabPage>(ventana, "tpConfiguraciones"), Clave));

                // Help shows exactly one message box, and its text is what gets returned.
                string ayuda = Assert.Single(Entorno.Contestar(Entorno.Control<Button>(ventana, "btnConfAyuda").PerformClick));
                Assert.Contains("- Para agregar suscriptores debe tener creada las tablas del suscriptor en sql server.", ayuda);
                // Salir switches the tab control back to tpPrincipal.
                Entorno.Control<Button>(ventana, "btnConfSalir").PerformClick();
                Assert.Equal("tpPrincipal", pestanas.SelectedTab.Name);
            }
            finally { Entorno.Cerrar(ventana); }
        }

        [Fact]
        public void FlechasYModoMonitorCambianLosPaneles()
        {
            var ventana = Entorno.AbrirVentana();
            try
            {
                var superior = Entorno.Control<Panel>(ventana, "panel13");
                var inferior = Entorno.Control<Panel>(ventana, "panel15");
                int alto = superior.Height, altoInferior = inferior.Height;
                Entorno.Invocar(ventana, "btnConfArriba_Click", null, EventArgs.Empty);
                Entorno.Invocar(ventana, "btnConfGrillaArriba_Click", null, EventArgs.Empty);
                // Each arrow moves the border by 10: the upper panel loses 10 and the lower one
                // gains 10.
                Assert.Equal(new[] { alto - 10, altoInferior + 10 }, new[] { superior.Height, inferior.Height });

                var modo = Entorno.Control<Button>(ventana, "btnPrinModoMonitor");
                modo.PerformClick();
                Assert.Equal(new object[] { 90, "Modo Normal" }, new object[] { superior.Height, modo.Text });
                modo.PerformClick();
                // Leaving monitor mode sets the upper panel to 400, not back to the height it had
                // before the arrows.
                Assert.Equal(new object[] { 400, "Modo Monitor" }, new object[] { superior.Height, modo.Text });
            }
            finally { Entorno.Cerrar(ventana); }
        }
    }
}
