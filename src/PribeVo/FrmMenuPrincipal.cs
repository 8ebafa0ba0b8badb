/*
 * Main window of a polling service. On load it subscribes the log box to MasterLog notifications
 * and loads configuration instance 0 into two grids. The Iniciar button runs a loop: each cycle
 * reads a per-instance flag from the database through DebugMode, then, if allowed, runs eight
 * awaited updaters in turn for every configured company, then sleeps for the configured cycle
 * time. The private estado field, the static detener flag and the start button's text together
 * hold the run state, and Estado is the one place that changes all three. The configuration tab is
 * guarded by the run state and a key prompt. Its buttons write values into fixed cells of
 * dgvConfParam, and ConfHandler.Guardar persists both grids.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.IO;

using Microsoft.Win32;
using Rentenor.Util;
using Rentenor.MasterLogs;
using SIMPLE_API.CertificadoX509;
using PribeVo.Configuraciones;
using PribeVo.Ayudantes;
using PribeVo.RCOF;

namespace PribeVo
{
    internal partial class FrmMenuPrincipal : Form
    {
        /// <summary>
        /// Run states kept in estado. Only Normal allows the configuration tab to open.
        /// </summary>
        private enum EnumEstado
        {
            Normal = 0,
            Configurando = 1,
            Actualizando = 2,
            DeteniendoActualizacion = 3
        }

        /// <summary>
        /// When true, the title shows a debug banner, DebugMode inverts its flag handling, and the
        /// flag is set back to 0 when the loop ends and when the form closes.
        /// </summary>
        private bool debug = false;
        EnumEstado estado = EnumEstado.Normal;
        /// <summary>
        /// Stop request checked by the update loop before each company, after each company and at
        /// each new cycle. Estado sets it on the Normal, Actualizando and DeteniendoActualizacion
        /// paths.
        /// </summary>
        public static bool detener = false;
        internal FrmMenuPrincipal()
        {
            InitializeComponent();
        }

        private void FrmMenuPrincipal_Load(object sender, EventArgs e)
        {
            // Subscribing before the configuration loads means MasterLog messages raised while it
            // loads already reach the log box.
            InicializacionML();
            InicializacionConf();

            // Replaces the designer title with one that includes the product version.
            this.Text = "Vigía(Consultas Acuse Recibo) - " + Application.ProductVersion;
            if (debug) this.Text = "Vigía(Consultas Generales) - " + Application.ProductVersion + "      D E B U G    M O D E    I S    A C T I V A T E D";
        }

        //Acciones ML.
        internal void InicializacionML()
        {
            MasterLog.Notificar += Notificaciones;
        }

        //Acciones de la configuración.
        internal void InicializacionConf()
        {
            // Changing the index from -1 to 0 raises SelectedIndexChanged, so instance 0 is loaded
            // and both grids are filled before FormatearGrilla formats the parameter grid.
            cmbConfInstancias.SelectedIndex = 0;
            ConfHandler.FormatearGrilla(ref dgvConfParam);
        }

        private void cmbConfInstancias_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The combo items are "0" to "9" in order, so the selected index equals the instance
            // number shown.
            Conf.Inicializar(cmbConfInstancias.SelectedIndex);
            ConfHandler.ActualizarGrillaConf(ref dgvConfParam);
            ConfHandler.ActualizarGrillaSusc(ref dgvConfSusc);
        }

        #region Funciones principales
        private void Notificaciones(object sender, MasterLogArgs e)
        {
            // Keeps the log short by clearing it once it holds more than 100 lines. For example,
            // with 101 lines the next message clears the box and then starts it again. The text is
            // appended as given, with no newline added here.
            Action<RichTextBox, string> accion = (rtb, texto) =>
            {
                if (rtb.Lines.Length > 100) { rtb.Clear(); }
                rtb.AppendText(texto);
                rtb.ScrollToCaret();
            };
            // Invoke runs the append on the UI thread and blocks the notifying thread until it is
            // done, so notifications raised from worker threads update the box in order.
            this.Invoke(accion, rtbPrinLog, "→" + e.Mensaje);
        }

        /// <summary>
        /// Gate for tab changes. Entering the configuration tab needs state Normal, an accepted
        /// switch to Configurando and the correct key. Selecting any other tab resets the state to
        /// Normal.
        /// </summary>
        private void tcPrincipal_Selecting(object sender, TabControlCancelEventArgs e)
        {
            if (e.TabPage == tpConfiguraciones)
            {
                if (this.estado != EnumEstado.Normal)
                {
                    MessageBox.Show("No es posible, mientras este activo el proceso de actualización.");
                    e.Cancel = true;
                    return;
                }
            }
            if (e.TabPage != tpConfiguraciones)
            {
                Estado(EnumEstado.Normal);
                return;
            }
            //Acceder a configuración.
            if (!Estado(EnumEstado.Configurando)) { e.Cancel = true; return; }
            // The InputBox returns an empty string on cancel, so cancelling follows the same path
            // as a wrong key.
            string clave = Microsoft.VisualBasic.Interaction.InputBox("Introduzca clave:", "Rentenor Reenvíos", string.Empty, -1, -1);
            if (clave != "<CLAVE_CONFIGURACION>")
            {
                MasterLog.Agregar("Clave incorrecta ó cancelado.", false);
                Estado(EnumEstado.Normal);
                e.Cancel = true;
                return;
            }

            // Restores the tab area if monitor mode or the arrow buttons shrank it below 400 px,
            // and enlarges the window so the grids are visible.
            if (panel13.Height < 400)
            {
                panel13.Height = 400;
                this.Size = new Size(1000, 700);
            }
            ConfHandler.ActualizarGrillaConf(ref dgvConfParam);
            ConfHandler.ActualizarGrillaSusc(ref dgvConfSusc);
        }

        private void toolStripMenuItem1_Click(object sender, EventArgs e)
        {
            rtbPrinLog.Clear();
        }

        /// <summary>
        /// Applies a state change and returns whether it was accepted. Only Configurando can be
        /// refused, and that happens while the start button reads "Detener". The button text set
        /// here is what btnPrinIniciar_Click reads to decide its action.
        /// </summary>
        private bool Estado(EnumEstado tipoAcceso)
        {
            bool aceptado = false;
            if (tipoAcceso == EnumEstado.Normal)
            {
                btnPrinIniciar.Text = "Iniciar";
                detener = false;
                aceptado = true;
                this.estado = EnumEstado.Normal;
            }
            if (tipoAcceso == EnumEstado.Configurando)
            {
                if (btnPrinIniciar.Text == "Detener")
                {
                    MasterLog.Agregar("No es posible abrir el panel de configuraciones mientras se esten actualizando los contribuyentes", false);
                    return aceptado;
                }
                this.estado = EnumEstado.Configurando;
                aceptado = true;
            }
            if (tipoAcceso == EnumEstado.Actualizando)
            {
                btnPrinIniciar.Enabled = true;
                btnPrinIniciar.Text = "Detener";
                detener = false;
                aceptado = true;
                this.estado = EnumEstado.Actualizando;
            }
            if (tipoAcceso == EnumEstado.DeteniendoActualizacion)
            {
                btnPrinIniciar.Text = "Deteniendo";
                detener = true;
                aceptado = true;
                this.estado = EnumEstado.DeteniendoActualizacion;
            }
            // Lets the new button text repaint before the caller goes on. The refused path returns
            // before this line.
            Application.DoEvents();

            return aceptado;
        }

        /// <summary>
        /// The button's text decides the action: "Deteniendo" ignores the click, "Detener" requests
        /// a stop, and anything else starts the loop. Clicks can be handled while the loop runs
        /// because each await gives control back to the UI thread.
        /// </summary>
        private async void btnPrinIniciar_Click(object sender, EventArgs e)
        {
            if (btnPrinIniciar.Text == "Deteniendo")
            {
                return;
            }
            if (btnPrinIniciar.Text == "Detener")
            {
                detener = true;
                MasterLog.Agregar("Deteniendo procesos de actualizacion", false);
                Estado(EnumEstado.DeteniendoActualizacion);
                return;
            }

            //Abandonar el metodo si la configuraciones fueron incorrectas.
            if (!Conf.Datos.DatosOK)
                if (MessageBox.Show("Hubieron problemas para validar datos configuracion. Desea continuar?", "Rentenor", MessageBoxButtons.YesNo) == DialogResult.No) return;

            //Si no es posible cambiar estado, finalizar el metodo.
            if (!Estado(EnumEstado.Actualizando)) return;

            MasterLog.SoloNotificar("*****************************************");
            MasterLog.Agregar($"Se inicia proceso de actualizacion.", false);
            //Si detener es false
            while (!detener)
            {
                // True means this pass skips every company; continue re-checks detener before the
                // next pass.
                bool reiniciar = await DebugMode();
                if (reiniciar) { continue; }

                // The eight updaters run one after another for each company, in this fixed order,
                // and each is awaited before the next starts.
                foreach (Suscriptor empresa in Conf.Datos.Empresas)
                {
                    if (detener) { break; }

                    await new ConsultorEstadoAcuse(empresa.Rut, empresa.DV).Actualizar();
                    await new ConsultorEnviosFacturas(empresa.Rut).Actualizar();
                    await new ReenvioBoletas(empresa.Rut).Actualizar();
                    await new GeneradorRCOF(empresa.Rut).Actualizar();
                    await new EnviadorRCOF(empresa.Rut).Actualizar();
                    await new ConsEstadoRCOF(empresa.Rut).Actualizar();
                    await new MailCli(empresa.Rut).Actualizar();
                    await new MailCom(empresa.Rut).Actualizar();

                    // A stop requested during a company's updaters takes effect only after all
                    // eight have finished.
                    if (detener) { break; }
                }
                //Tiempo entre ciclos de actualizacion
                await TiempoEspera();
            }//Detener es true
            if (debug)
            {
                string msj;
                // Debug only: clears the instance flag so the next run starts from 0.
                Conexion.EjecutarQuery($"UPDATE rentenorStatus SET ConsultasGeneralesDetener = 0 WHERE instancia = {Conf.instancia}", Conf.Datos.CnxLogs, out msj);
            }

            MasterLog.Agregar($"Actualización detenida.", false);
            // Sets the button back to "Iniciar" and clears detener, so the next click starts a new
            // loop.
            Estado(EnumEstado.Normal);
        }

        /// <summary>
        /// The designer hides this button. It runs the received-date updater for each company, one
        /// at a time.
        /// </summary>
        private async void btnPrueba_Click(object sender, EventArgs e)
        {
            foreach (Suscriptor empresa in Conf.Datos.Empresas)
            {
                await new PribeVo.ConsultorFechasDTE_SII.ConsFechReceDTE_SII(empresa.Rut).Actualizar();
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Looks for ReadMe.txt in the application base directory and opens it through the
            // shell's file association.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReadMe.txt");

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo = new System.Diagnostics.ProcessStartInfo { UseShellExecute = true, FileName = path };
            p.Start();
            // Waits for the viewer on a pool thread so the UI thread is not blocked.
            Task.Run(() => p.WaitForExit());
        }

        /// <summary>
        /// Sleeps on a pool thread so the UI stays responsive. TiemCicl is parsed as milliseconds,
        /// so "60000" waits one minute. A non-numeric value makes int.Parse throw, and the
        /// exception surfaces at the caller's await. It always returns true.
        /// </summary>
        async Task<bool> TiempoEspera()
        {
            MasterLog.SoloNotificar("*****************************************");
            MasterLog.SoloNotificar("Tiempo de espera para reiniciar el ciclo.");
            await Task.Run(
                () =>
                {
                    System.Threading.Thread.Sleep(int.Parse(Conf.Datos.TiemCicl));
                }
            );
            return true;
        }

        /// <summary>
        /// Reads the per-instance flag ConsultasGeneralesDetener from rentenorStatus. Outside debug:
        /// "1" is rewritten to "2", and while the flag is "1" or "2" the cycle only waits and
        /// returns true, so no company is queried. "0" lets the cycle run and stamps
        /// consultasGeneralesFecha. Any other value (for example null) returns false without a
        /// stamp. In debug: "0" is set to "1", and every value except "2" waits and returns true.
        /// </summary>
        async Task<bool> DebugMode()
        {
            bool respuesta = false;
            string msj = string.Empty;
            // The flag is compared as text, so the branches below depend on the exact string
            // returned.
            string detenerGlobal = Conexion.ObtenerValor($"SELECT ConsultasGeneralesDetener FROM rentenorStatus WHERE instancia = {Conf.instancia}", Conf.Datos.CnxLogs, out msj);

            // The local detenerGlobal still holds "0" after this update, so in debug this same
            // pass waits and returns true. Only a later read sees the 1.
            if (debug && detenerGlobal == "0") Conexion.EjecutarQuery($"UPDATE rentenorStatus SET ConsultasGeneralesDetener = 1 WHERE instancia = {Conf.instancia}", Conf.Datos.CnxLogs, out msj);

            if (!debug)
            {
                if (detenerGlobal == "1")
                {
                    // The rewrite to 2 happens before the wait below, so the next cycle reads "2"
                    // and keeps waiting without writing again.
                    Conexion.EjecutarQuery($"UPDATE rentenorStatus SET ConsultasGeneralesDetener = 2 WHERE instancia = {Conf.instancia}", Conf.Datos.CnxLogs, out msj);
                }
                if (detenerGlobal == "1" | detenerGlobal == "2")
                {
                    MasterLog.SoloNotificar($"**************DEBUG MODE****************");
                    //Tiempo entre ciclos de actualizacion
                    await TiempoEspera();
                    respuesta = true;
                }
                // Stamps the current local time, converted to text, only on passes that go on to
                // query companies.
                if (detenerGlobal == "0") Conexion.EjecutarQuery($"UPDATE rentenorStatus SET consultasGeneralesFecha = '{DateTime.Now}' WHERE instancia = {Conf.instancia}", Conf.Datos.CnxLogs, out msj);
            }
            else
            {
                if (detenerGlobal != "2")
                {
                    await TiempoEspera();
                    respuesta = true;
                }
            }

            return respuesta;
        }

        #endregion

        /// <summary>
        /// Debug only: sets the instance flag back to 0 on close, as the loop does when it stops.
        /// </summary>
        private void FrmMenuPrincipal_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (debug)
            {
                string msj;
                Conexion.EjecutarQuery($"UPDATE rentenorStatus SET ConsultasGeneralesDetener = 0 WHERE instancia = {Conf.instancia}", Conf.Datos.CnxLogs, out msj);
            }

        }

        #region Acciones de la configuracion
        /// <summary>
        /// Picks a certificate file and its key, checks them with ComprobarX509, and only on
        /// success writes the path to row 1 and the key to row 2 of the value column. Nothing is
        /// saved until Guardar.
        /// </summary>
        private void btnConfAgregarCert_Click(object sender, EventArgs e)
        {
            OpenFileDialog archivo = new OpenFileDialog();
            archivo.Filter = "Certificado files (*.pfx)|*.pfx|Todos (*.*)|*.*";
            archivo.Title = "Seleccione certificado";

            DialogResult resultado = archivo.ShowDialog();

            if (!archivo.CheckPathExists || resultado != DialogResult.OK) { archivo.Dispose(); return; }

            string path = archivo.FileName;
            // The dialog is disposed before the key prompt because only the chosen path is needed
            // afterwards.
            archivo.Dispose();

            string contraseña = Microsoft.VisualBasic.Interaction.InputBox("Introduzca clave del certificado", "Asistente certificado", string.Empty, -1, -1);

            if (!X509Handler.ComprobarX509(path, contraseña))
            {
                MessageBox.Show("Ocurrieron problemas para cargar el certificado, verifique la contraseña y/o extensión del archivo. Ej. (*.pfx)");
                return;
            }

            dgvConfParam[2, 1].Value = path;
            dgvConfParam[2, 2].Value = contraseña;
        }

        /// <summary>
        /// Builds a connection string from four prompts and writes it into the grid row for the
        /// chosen connection. The row is the choice plus 2, so choice "4" (RCOF) goes to row 6. A
        /// choice rejected by Utiles.Existe against the seven codes ends the method.
        /// </summary>
        private void btnAgregarConexiones_Click(object sender, EventArgs e)
        {
            string msjIndicaciones = $"Introduzca numero correspondiente a la conexion. {Environment.NewLine}" +
                $"1 - Ventas {Environment.NewLine}" +
                $"2 - Compras {Environment.NewLine}" +
                $"3 - Envios{Environment.NewLine}" +
                $"4 - RCOF{Environment.NewLine}" +
                $"5 - Reciclaje{Environment.NewLine}" +
                $"6 - Logs{Environment.NewLine}" +
                $"7 - Contribuyentes";
            string numeroConexion = Microsoft.VisualBasic.Interaction.InputBox(msjIndicaciones, "Asistente de conexiones", "1", -1, -1);
            string[] conexiones = { "1", "2", "3", "4", "5", "6", "7" };
            if (!Utiles.Existe(conexiones, numeroConexion))
            {
                MessageBox.Show("Seleccion no valida"); return;
            }

            string servidor = Microsoft.VisualBasic.Interaction.InputBox("Introduzca instancia base de datos", "Asistente conexiones", "factura.example,5001", -1, -1);
            string database = Microsoft.VisualBasic.Interaction.InputBox("Introduzca nombre base de datos", "Asistente conexiones", "facturas", -1, -1);
            string usuario = Microsoft.VisualBasic.Interaction.InputBox("Introduzca nombre de usuario", "Asistente conexiones", "sa", -1, -1);
            string contrasena = Microsoft.VisualBasic.Interaction.InputBox("Introduzca clave de acceso", "Asistente conexiones", "12345", -1, -1);

            string cnx = $"Data Source={servidor};Initial Catalog={database};Persist Security Info=True;User ID={usuario};Password={contrasena};Connect Timeout= 45";

            // Same values as cnx but with a 5-second timeout, so a bad server fails the check
            // quickly. The stored string keeps 45 seconds.
            string cnxComprobar = $"Data Source={servidor};Initial Catalog={database};Persist Security Info=True;User ID={usuario};Password={contrasena};Connect Timeout= 5";

            if (!Utiles.ValidarConexion(cnxComprobar))
            {
                MessageBox.Show("Error en la comprobacion por favor intente nuevamente"); return;
            }

            // Rows 3 to 9 of column 2 must match the order in which ConfHandler fills the
            // parameter grid.
            if (numeroConexion == "1") dgvConfParam[2, 3].Value = cnx;
            if (numeroConexion == "2") dgvConfParam[2, 4].Value = cnx;
            if (numeroConexion == "3") dgvConfParam[2, 5].Value = cnx;
            if (numeroConexion == "4") dgvConfParam[2, 6].Value = cnx;
            if (numeroConexion == "5") dgvConfParam[2, 7].Value = cnx;
            if (numeroConexion == "6") dgvConfParam[2, 8].Value = cnx;
            if (numeroConexion == "7") dgvConfParam[2, 9].Value = cnx;
        }

        private void btnConfAgregarSuscriptor_Click(object sender, EventArgs e)
        {
            ayuSuscriptores suscriptoresForm = new ayuSuscriptores();
            // The dialog uses the current sales and taxpayer connections. A null subscriber means
            // nothing was chosen, so no row is added.
            suscriptoresForm.ShowDialog(Conf.Datos.CnxVentas, Conf.Datos.CnxContribuyentes, out Suscriptor suscriptor);

            if (suscriptor != null)
            {
                // Values follow the designer column order: Rut, DV, description, resolution
                // number, resolution date and RCOF. The date is stored as short-date text in the
                // current culture.
                dgvConfSusc.Rows.Add(suscriptor.Rut,
                    suscriptor.DV,
                    suscriptor.RazonSocial,
                    suscriptor.NumeroResolucion,
                    suscriptor.FechaResolucion.ToShortDateString(),
                    suscriptor.EmiteRCOF);
            }
        }

        private void btnMuestraAyuda_Click(object sender, EventArgs e)
        {
            string msg = "- Los datos de configuracion se guardan localmente en un xml de forma cifrada. \r\n ";
            msg += "- Los datos de contribuyentes se almacenan en la tabla <contribuyentes>. \r\n";
            MessageBox.Show(msg);
        }

        private void btnConfGuar_Click(object sender, EventArgs e)
        {
            // Persists both grids together. Edits made by the other configuration buttons exist
            // only in the grids until this runs.
            ConfHandler.Guardar(ref dgvConfParam, ref dgvConfSusc);
        }

        private void btnConfSalirConf_Click(object sender, EventArgs e)
        {
            // Setting SelectedTab raises Selecting, whose non-configuration branch already resets
            // the state; the next line resets it explicitly as well.
            tcPrincipal.SelectedTab = tpPrincipal;
            Estado(EnumEstado.Normal);
        }

        private void btnConfAyuda_Click(object sender, EventArgs e)
        {
            string msjIndicaciones = "- Los datos de configuracion se guardan localmente en un xml de forma cifrada. \r\n ";
            msjIndicaciones += "- Para agregar suscriptores debe agregar y validar las cadenas de conexión de contribuyentes y ventas. \r\n";
            msjIndicaciones += "- Para agregar suscriptores debe tener creada las tablas del suscriptor en sql server. \r\n";
            MessageBox.Show(msjIndicaciones);
        }
        #endregion Fin

        #region Area de monitoreo en pestaña principal
        private void btnConfArriba_Click(object sender, EventArgs e)
        {
            // The tab area is docked to the top and the log panel fills the rest, so shrinking the
            // tab area by 10 px gives the log 10 px more.
            panel13.Height -= 10 ;
        }

        private void btnConfAbajo_Click(object sender, EventArgs e)
        {
            panel13.Height += 10;
        }

        private void btnConfGrillaArriba_Click(object sender, EventArgs e)
        {
            // The subscription panel is docked to the bottom, so growing it moves its top edge up
            // and takes 10 px from the parameter grid above.
            panel15.Height += 10;
        }

        private void btnConfGrillaAbajo_Click(object sender, EventArgs e)
        {
            panel15.Height -= 10;
        }

        /// <summary>
        /// Toggles between a 90 px tab area, which leaves most of the window to the log, and a 400
        /// px one. Both modes resize the window to 1000×700.
        /// </summary>
        private void btnPrinModoMonitor_Click(object sender, EventArgs e)
        {
            if (btnPrinModoMonitor.Text == "Modo Monitor")
            {
                panel13.Height = 90;
                btnPrinModoMonitor.Text = "Modo Normal";
            }
            else
            {
                panel13.Height = 400;
                btnPrinModoMonitor.Text = "Modo Monitor";
            }
            this.Size = new Size(1000, 700);
            
        }




        #endregion
    }
}
