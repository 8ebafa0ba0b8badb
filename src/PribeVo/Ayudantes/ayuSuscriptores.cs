/*
 * Shows a modal picker that lists subscriber RUTs, taken from the names of tables matching
 * xmlVentas_ in the contributors database, and returns the chosen one's details. The public
 * ShowDialog overload checks both connection strings, shows the form, and builds a Suscriptor only
 * when Aceptar has set the resultado field to OK. On load the combo box gets row 0 of the query as
 * a placeholder, followed by RUTs. Each selection change looks the RUT up in contribuyentes1, then
 * in contribuyentes2, and stores the razón social, dv, numres and fecres that ShowDialog reads
 * once the form closes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Rentenor.Util;
using Rentenor.MasterLogs;

namespace PribeVo.Ayudantes
{
    public class ayuSuscriptores : Form
    {
        #region Propiedades
        private string cnxVentas = String.Empty;
        private string cnxContribuyentes = String.Empty;
        /// <summary>
        /// Stays Cancel unless Aceptar succeeds; ShowDialog reads this field rather than the base
        /// dialog result.
        /// </summary>
        private DialogResult resultado = DialogResult.Cancel;
        /// <summary>
        /// These three are filled by the selection handler from the matched contributor row and
        /// copied into the Suscriptor on OK.
        /// </summary>
        private DateTime fecres;
        private int numres;
        private string dv;
        #endregion

        #region Controles
        private IContainer components = null;
        private Label label1;
        private ComboBox cmbSuscriptores;
        private Button btnAceptar;
        private Button btnCancelar;
        private TextBox tbxDescripcion;
        #endregion

        public ayuSuscriptores()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns Cancel with suscriptor null, without showing the form, if either connection
        /// string fails validation; cnxVentas is used only for this check.
        /// </summary>
        public DialogResult ShowDialog(string cnxVentas, string cnxContribuyentes, out Suscriptor suscriptor)
        {
            suscriptor = null;
            this.cnxVentas = cnxVentas;
            this.cnxContribuyentes = cnxContribuyentes;
            #region Validaciones iniciales
            if(!Utiles.ValidarConexion(cnxVentas))
            {
                MasterLog.SoloNotificar("AyuSusc(34): Cadena de conexión ventas no valida");
                return resultado;
            }
            if (!Utiles.ValidarConexion(cnxContribuyentes))
            {
                MasterLog.SoloNotificar("AyuSusc(44): Cadena de conexión contribuyentes no valida");
                return resultado;
            }
            #endregion
            // The base return value is ignored; the outcome comes from resultado, which Aceptar
            // sets.
            ShowDialog();
            if(resultado == DialogResult.OK)
            {
                suscriptor = new Suscriptor();
                // The combo text is the table-name suffix, not the full RUT read from the
                // contributor row.
                suscriptor.Rut = cmbSuscriptores.Text;
                suscriptor.RazonSocial = tbxDescripcion.Text;
                suscriptor.DV = this.dv;
                suscriptor.NumeroResolucion = this.numres;
                suscriptor.FechaResolucion = this.fecres;
            }
            return resultado;
        }

        #region Eventos
        private void ayuSuscriptores_Load(object sender, EventArgs e)
        {
            CargarSuscriptores();
        }

        private void CargarSuscriptores()
        {
            // Row 0 of this result is selected at load, and the other handlers treat index 0 as no
            // choice.
            string consulta = "SELECT 'Seleccione' " +
                "UNION " +
				"SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME like 'xmlVentas_%'";
            string retorno = string.Empty;
            #region Cargar suscriptores
            try
            {
                DataTable dtResultado = Conexion.ObtenerDatos(consulta, this.cnxContribuyentes, out retorno);
                cmbSuscriptores.Items.Clear();
                foreach(DataRow fila in dtResultado.Rows)
                {
                    // Strips the prefix case-insensitively, so xmlVentas_76123456 becomes
                    // 76123456.
                    string rut = System.Text.RegularExpressions.Regex.Replace(fila[0].ToString(), "^xmlventas_", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    cmbSuscriptores.Items.Add(rut);
                }
                // Selecting index 0 fires SelectedIndexChanged, which clears the description and
                // returns early.
                cmbSuscriptores.SelectedIndex = 0;
            }
            catch(Exception ex)
            {
                MasterLog.SoloNotificar("AyuSusc(34): " + ex.Message);
            }
            #endregion
        }

        private void cmbSuscriptores_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.tbxDescripcion.Clear();
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox.SelectedIndex == 0) return;
            int idx = comboBox.SelectedIndex;
            // Single quotes are doubled because the value is concatenated into a SQL string
            // literal.
            string rutBuscado = comboBox.Items[idx].ToString().Replace("'", "''");
            #region Cargar detalle
            // The trailing % matches any RUT starting with the value, so 76123456 matches
            // 76123456-K; TOP(1) keeps one row if several match.
            string consulta = @"SELECT TOP(1) [RUT], [RAZON SOCIAL], [NUMERO RESOLUCION], [FECHA RESOLUCION] FROM contribuyentes1
WHERE [RUT] like '" + rutBuscado + "%'";
            string retorno = String.Empty;
            DataTable dtResultado = new DataTable();
            try
            {
                dtResultado = Conexion.ObtenerDatos(consulta, this.cnxContribuyentes, out retorno);
                if (dtResultado.Rows.Count == 0)
                {
                    // Buscar en el otro contribuyente
                    consulta = @"SELECT TOP(1) [RUT], [RAZON SOCIAL], [NUMERO RESOLUCION], [FECHA RESOLUCION] FROM contribuyentes2
WHERE [RUT] like '" + rutBuscado + "%'";
                    dtResultado = Conexion.ObtenerDatos(consulta, this.cnxContribuyentes, out retorno);
                }
                // With no match in either table the dialog closes as Cancel, so ShowDialog returns
                // no subscriber.
                if (dtResultado.Rows.Count == 0)
                {
                    MessageBox.Show("La empresa no se encuentra en la lista de contribuyentes");
                    resultado = DialogResult.Cancel;
                    this.Close();
                    return;
                }
                this.tbxDescripcion.Text = dtResultado.Rows[0]["RAZON SOCIAL"].ToString();
                var rut = dtResultado.Rows[0]["RUT"].ToString();
                // Takes the single character after the last hyphen: 76123456-K gives K; with no
                // hyphen LastIndexOf is -1 and the first character is taken.
                this.dv = rut.Substring(rut.LastIndexOf("-") + 1,1);
                // If parsing fails here, the catch logs it and goes back to the placeholder, so
                // Aceptar cannot return dv, numres and fecres from an earlier choice.
                this.numres = int.Parse(dtResultado.Rows[0]["NUMERO RESOLUCION"].ToString());
                this.fecres = DateTime.Parse(dtResultado.Rows[0]["FECHA RESOLUCION"].ToString());
            }
            catch (Exception ex)
            {
                MasterLog.SoloNotificar("AyuSusc(34): " + ex.Message);
                comboBox.SelectedIndex = 0;
            }
            #endregion
        }

        /// <summary>
        /// Index 0 or -1 means no real choice; otherwise OK is recorded before closing so
        /// ShowDialog can build the Suscriptor.
        /// </summary>
        private void btnAceptar_Click(object sender, EventArgs e)
        {
            if(cmbSuscriptores.SelectedIndex <= 0)
            {
                MessageBox.Show("Debe seleccionar una opción");
            }
            else
            {
                this.resultado = DialogResult.OK;
                this.Close();
            }
        }

        /// <summary>
        /// Leaves resultado unchanged, so ShowDialog returns its current value and builds no
        /// subscriber when that value is Cancel.
        /// </summary>
        private void btnCancelar_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        #region Diseño
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Enter triggers Agregar through AcceptButton and Escape triggers Cancelar through
        /// CancelButton; equal minimum and maximum sizes fix the window size, and Load and
        /// SelectedIndexChanged are wired to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ayuSuscriptores));
            this.label1 = new Label();
            this.cmbSuscriptores = new ComboBox();
            this.btnAceptar = new Button();
            this.btnCancelar = new Button();
            this.tbxDescripcion = new TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(16, 11);
            this.label1.Name = "label1";
            this.label1.Size = new Size(260, 17);
            this.label1.TabIndex = 0;
            this.label1.Text = "Selecciones el rut que desea subscribir:";
            // 
            // cmbSuscriptores
            // 
            this.cmbSuscriptores.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cmbSuscriptores.FormattingEnabled = true;
            this.cmbSuscriptores.Location = new Point(18, 47);
            this.cmbSuscriptores.Name = "cmbSuscriptores";
            this.cmbSuscriptores.Size = new Size(158, 24);
            this.cmbSuscriptores.TabIndex = 1;
            this.cmbSuscriptores.SelectedIndexChanged += new EventHandler(this.cmbSuscriptores_SelectedIndexChanged);
            // 
            // btnAceptar
            // 
            this.btnAceptar.Location = new Point(385, 89);
            this.btnAceptar.Name = "btnAceptar";
            this.btnAceptar.Size = new Size(85, 34);
            this.btnAceptar.TabIndex = 2;
            this.btnAceptar.Text = "Agregar";
            this.btnAceptar.UseVisualStyleBackColor = true;
            this.btnAceptar.Click += new EventHandler(this.btnAceptar_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.DialogResult = DialogResult.Cancel;
            this.btnCancelar.Location = new Point(492, 89);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(85, 34);
            this.btnCancelar.TabIndex = 2;
            this.btnCancelar.Text = "Cancelar";
            this.btnCancelar.UseVisualStyleBackColor = true;
            this.btnCancelar.Click += new EventHandler(this.btnCancelar_Click);
            // 
            // tbxDescripcion
            // 
            this.tbxDescripcion.Location = new Point(187, 48);
            this.tbxDescripcion.Name = "tbxDescripcion";
            this.tbxDescripcion.ReadOnly = true;
            this.tbxDescripcion.Size = new Size(390, 22);
            this.tbxDescripcion.TabIndex = 3;
            // 
            // ayuSuscriptores
            // 
            this.AcceptButton = this.btnAceptar;
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(598, 142);
            this.Controls.Add(this.tbxDescripcion);
            this.Controls.Add(this.btnCancelar);
            this.Controls.Add(this.btnAceptar);
            this.Controls.Add(this.cmbSuscriptores);
            this.Controls.Add(this.label1);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximumSize = new Size(616, 189);
            this.MinimumSize = new Size(616, 189);
            this.Name = "ayuSuscriptores";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Suscriptor";
            this.TopMost = true;
            this.Load += new EventHandler(this.ayuSuscriptores_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
