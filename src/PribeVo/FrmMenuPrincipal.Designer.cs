namespace PribeVo
{
    partial class FrmMenuPrincipal
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMenuPrincipal));
            this.tpPrincipal = new System.Windows.Forms.TabPage();
            this.panel7 = new System.Windows.Forms.Panel();
            this.btnPrinModoMonitor = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnPrueba = new System.Windows.Forms.Button();
            this.btnPrinIniciar = new System.Windows.Forms.Button();
            this.tcPrincipal = new System.Windows.Forms.TabControl();
            this.tpConfiguraciones = new System.Windows.Forms.TabPage();
            this.panel5 = new System.Windows.Forms.Panel();
            this.panel12 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel9 = new System.Windows.Forms.Panel();
            this.dgvConfParam = new System.Windows.Forms.DataGridView();
            this.dgvConfParamCampo = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.panel15 = new System.Windows.Forms.Panel();
            this.panel8 = new System.Windows.Forms.Panel();
            this.dgvConfSusc = new System.Windows.Forms.DataGridView();
            this.dgvConfSuscRut = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvConfSuscDV = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvConfSuscDes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvConfSuscNumRes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvConfSuscFecRes = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dgvConfSuscEmiRCOF = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.panel4 = new System.Windows.Forms.Panel();
            this.btnConfGrillaAbajo = new System.Windows.Forms.Button();
            this.btnConfGrillaArriba = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.panel6 = new System.Windows.Forms.Panel();
            this.btnConfAbajo = new System.Windows.Forms.Button();
            this.btnConfArriba = new System.Windows.Forms.Button();
            this.btnConfAyuda = new System.Windows.Forms.Button();
            this.btnConfAgregarSuscriptor = new System.Windows.Forms.Button();
            this.btnConfAgregarConexiones = new System.Windows.Forms.Button();
            this.btnConfAgregarCert = new System.Windows.Forms.Button();
            this.btnConfSalir = new System.Windows.Forms.Button();
            this.btnConfGuar = new System.Windows.Forms.Button();
            this.cmbConfInstancias = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.panel11 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.rtbPrinLog = new System.Windows.Forms.RichTextBox();
            this.cmsLogs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.panel13 = new System.Windows.Forms.Panel();
            this.tpPrincipal.SuspendLayout();
            this.panel7.SuspendLayout();
            this.tcPrincipal.SuspendLayout();
            this.tpConfiguraciones.SuspendLayout();
            this.panel5.SuspendLayout();
            this.panel12.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvConfParam)).BeginInit();
            this.panel1.SuspendLayout();
            this.panel15.SuspendLayout();
            this.panel8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvConfSusc)).BeginInit();
            this.panel4.SuspendLayout();
            this.panel6.SuspendLayout();
            this.panel11.SuspendLayout();
            this.panel3.SuspendLayout();
            this.cmsLogs.SuspendLayout();
            this.panel13.SuspendLayout();
            this.SuspendLayout();
            // 
            // tpPrincipal
            // 
            this.tpPrincipal.Controls.Add(this.panel7);
            this.tpPrincipal.Location = new System.Drawing.Point(4, 22);
            this.tpPrincipal.Margin = new System.Windows.Forms.Padding(2);
            this.tpPrincipal.Name = "tpPrincipal";
            this.tpPrincipal.Padding = new System.Windows.Forms.Padding(2);
            this.tpPrincipal.Size = new System.Drawing.Size(728, 388);
            this.tpPrincipal.TabIndex = 1;
            this.tpPrincipal.Text = "Principal";
            this.tpPrincipal.UseVisualStyleBackColor = true;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.btnPrinModoMonitor);
            this.panel7.Controls.Add(this.btnHelp);
            this.panel7.Controls.Add(this.btnPrueba);
            this.panel7.Controls.Add(this.btnPrinIniciar);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel7.Location = new System.Drawing.Point(2, 2);
            this.panel7.Margin = new System.Windows.Forms.Padding(2);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(724, 384);
            this.panel7.TabIndex = 3;
            // 
            // btnPrinModoMonitor
            // 
            this.btnPrinModoMonitor.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPrinModoMonitor.Location = new System.Drawing.Point(530, 13);
            this.btnPrinModoMonitor.Margin = new System.Windows.Forms.Padding(2);
            this.btnPrinModoMonitor.Name = "btnPrinModoMonitor";
            this.btnPrinModoMonitor.Size = new System.Drawing.Size(110, 26);
            this.btnPrinModoMonitor.TabIndex = 2;
            this.btnPrinModoMonitor.Text = "Modo Monitor";
            this.btnPrinModoMonitor.UseVisualStyleBackColor = true;
            this.btnPrinModoMonitor.Click += new System.EventHandler(this.btnPrinModoMonitor_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnHelp.Location = new System.Drawing.Point(658, 13);
            this.btnHelp.Margin = new System.Windows.Forms.Padding(2);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(54, 26);
            this.btnHelp.TabIndex = 2;
            this.btnHelp.Text = "Leeme";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnPrueba
            // 
            this.btnPrueba.Location = new System.Drawing.Point(582, 65);
            this.btnPrueba.Margin = new System.Windows.Forms.Padding(2);
            this.btnPrueba.Name = "btnPrueba";
            this.btnPrueba.Size = new System.Drawing.Size(129, 54);
            this.btnPrueba.TabIndex = 1;
            this.btnPrueba.Text = "Pruebas";
            this.btnPrueba.UseVisualStyleBackColor = true;
            this.btnPrueba.Visible = false;
            this.btnPrueba.Click += new System.EventHandler(this.btnPrueba_Click);
            // 
            // btnPrinIniciar
            // 
            this.btnPrinIniciar.Location = new System.Drawing.Point(10, 14);
            this.btnPrinIniciar.Margin = new System.Windows.Forms.Padding(2);
            this.btnPrinIniciar.Name = "btnPrinIniciar";
            this.btnPrinIniciar.Size = new System.Drawing.Size(125, 27);
            this.btnPrinIniciar.TabIndex = 0;
            this.btnPrinIniciar.Text = "Iniciar";
            this.btnPrinIniciar.UseVisualStyleBackColor = true;
            this.btnPrinIniciar.Click += new System.EventHandler(this.btnPrinIniciar_Click);
            // 
            // tcPrincipal
            // 
            this.tcPrincipal.Controls.Add(this.tpPrincipal);
            this.tcPrincipal.Controls.Add(this.tpConfiguraciones);
            this.tcPrincipal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tcPrincipal.Location = new System.Drawing.Point(0, 0);
            this.tcPrincipal.Margin = new System.Windows.Forms.Padding(2);
            this.tcPrincipal.Name = "tcPrincipal";
            this.tcPrincipal.SelectedIndex = 0;
            this.tcPrincipal.Size = new System.Drawing.Size(736, 414);
            this.tcPrincipal.TabIndex = 0;
            this.tcPrincipal.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.tcPrincipal_Selecting);
            // 
            // tpConfiguraciones
            // 
            this.tpConfiguraciones.Controls.Add(this.panel5);
            this.tpConfiguraciones.Location = new System.Drawing.Point(4, 22);
            this.tpConfiguraciones.Margin = new System.Windows.Forms.Padding(2);
            this.tpConfiguraciones.Name = "tpConfiguraciones";
            this.tpConfiguraciones.Padding = new System.Windows.Forms.Padding(2);
            this.tpConfiguraciones.Size = new System.Drawing.Size(728, 388);
            this.tpConfiguraciones.TabIndex = 2;
            this.tpConfiguraciones.Text = "Configuraciones";
            this.tpConfiguraciones.UseVisualStyleBackColor = true;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.panel12);
            this.panel5.Controls.Add(this.panel6);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(2, 2);
            this.panel5.Margin = new System.Windows.Forms.Padding(2);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(724, 384);
            this.panel5.TabIndex = 0;
            // 
            // panel12
            // 
            this.panel12.Controls.Add(this.panel2);
            this.panel12.Controls.Add(this.panel15);
            this.panel12.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel12.Location = new System.Drawing.Point(183, 0);
            this.panel12.Margin = new System.Windows.Forms.Padding(2);
            this.panel12.Name = "panel12";
            this.panel12.Size = new System.Drawing.Size(541, 384);
            this.panel12.TabIndex = 1;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.panel9);
            this.panel2.Controls.Add(this.panel1);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Margin = new System.Windows.Forms.Padding(2);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(541, 160);
            this.panel2.TabIndex = 9;
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.dgvConfParam);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel9.Location = new System.Drawing.Point(0, 17);
            this.panel9.Margin = new System.Windows.Forms.Padding(2);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(541, 143);
            this.panel9.TabIndex = 9;
            // 
            // dgvConfParam
            // 
            this.dgvConfParam.AllowUserToAddRows = false;
            this.dgvConfParam.AllowUserToDeleteRows = false;
            this.dgvConfParam.AllowUserToResizeColumns = false;
            this.dgvConfParam.AllowUserToResizeRows = false;
            this.dgvConfParam.BackgroundColor = System.Drawing.Color.White;
            this.dgvConfParam.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvConfParam.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.White;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvConfParam.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvConfParam.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvConfParam.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvConfParamCampo,
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.ControlLight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvConfParam.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvConfParam.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvConfParam.GridColor = System.Drawing.Color.Gainsboro;
            this.dgvConfParam.Location = new System.Drawing.Point(0, 0);
            this.dgvConfParam.Margin = new System.Windows.Forms.Padding(2);
            this.dgvConfParam.Name = "dgvConfParam";
            this.dgvConfParam.RowHeadersVisible = false;
            this.dgvConfParam.RowHeadersWidth = 51;
            this.dgvConfParam.RowTemplate.Height = 24;
            this.dgvConfParam.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvConfParam.Size = new System.Drawing.Size(541, 143);
            this.dgvConfParam.TabIndex = 6;
            // 
            // dgvConfParamCampo
            // 
            this.dgvConfParamCampo.HeaderText = "Campo";
            this.dgvConfParamCampo.MinimumWidth = 6;
            this.dgvConfParamCampo.Name = "dgvConfParamCampo";
            this.dgvConfParamCampo.ReadOnly = true;
            this.dgvConfParamCampo.Visible = false;
            this.dgvConfParamCampo.Width = 125;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dataGridViewTextBoxColumn1.HeaderText = "Categoria";
            this.dataGridViewTextBoxColumn1.MinimumWidth = 6;
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 77;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn2.HeaderText = "Descripción";
            this.dataGridViewTextBoxColumn2.MinimumWidth = 6;
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(541, 17);
            this.panel1.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label3.Location = new System.Drawing.Point(0, 0);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(66, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "  Parámetros";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel15
            // 
            this.panel15.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel15.Controls.Add(this.panel8);
            this.panel15.Controls.Add(this.panel4);
            this.panel15.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel15.Location = new System.Drawing.Point(0, 160);
            this.panel15.Margin = new System.Windows.Forms.Padding(2);
            this.panel15.Name = "panel15";
            this.panel15.Size = new System.Drawing.Size(541, 224);
            this.panel15.TabIndex = 8;
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.dgvConfSusc);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel8.Location = new System.Drawing.Point(0, 18);
            this.panel8.Margin = new System.Windows.Forms.Padding(2);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(539, 204);
            this.panel8.TabIndex = 9;
            // 
            // dgvConfSusc
            // 
            this.dgvConfSusc.AllowUserToResizeColumns = false;
            this.dgvConfSusc.AllowUserToResizeRows = false;
            this.dgvConfSusc.BackgroundColor = System.Drawing.Color.White;
            this.dgvConfSusc.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvConfSusc.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.EnableWithoutHeaderText;
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.Color.White;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvConfSusc.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvConfSusc.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvConfSusc.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dgvConfSuscRut,
            this.dgvConfSuscDV,
            this.dgvConfSuscDes,
            this.dgvConfSuscNumRes,
            this.dgvConfSuscFecRes,
            this.dgvConfSuscEmiRCOF});
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle4.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.ControlLight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle4.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgvConfSusc.DefaultCellStyle = dataGridViewCellStyle4;
            this.dgvConfSusc.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvConfSusc.GridColor = System.Drawing.Color.Gainsboro;
            this.dgvConfSusc.Location = new System.Drawing.Point(0, 0);
            this.dgvConfSusc.Margin = new System.Windows.Forms.Padding(2);
            this.dgvConfSusc.Name = "dgvConfSusc";
            this.dgvConfSusc.RowHeadersVisible = false;
            this.dgvConfSusc.RowHeadersWidth = 51;
            this.dgvConfSusc.RowTemplate.Height = 24;
            this.dgvConfSusc.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvConfSusc.Size = new System.Drawing.Size(539, 204);
            this.dgvConfSusc.TabIndex = 7;
            // 
            // dgvConfSuscRut
            // 
            this.dgvConfSuscRut.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dgvConfSuscRut.HeaderText = "Rut";
            this.dgvConfSuscRut.MinimumWidth = 100;
            this.dgvConfSuscRut.Name = "dgvConfSuscRut";
            // 
            // dgvConfSuscDV
            // 
            this.dgvConfSuscDV.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dgvConfSuscDV.HeaderText = "DV";
            this.dgvConfSuscDV.MinimumWidth = 6;
            this.dgvConfSuscDV.Name = "dgvConfSuscDV";
            this.dgvConfSuscDV.Width = 47;
            // 
            // dgvConfSuscDes
            // 
            this.dgvConfSuscDes.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dgvConfSuscDes.HeaderText = "Descripción";
            this.dgvConfSuscDes.MinimumWidth = 6;
            this.dgvConfSuscDes.Name = "dgvConfSuscDes";
            // 
            // dgvConfSuscNumRes
            // 
            this.dgvConfSuscNumRes.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dgvConfSuscNumRes.HeaderText = "N° Resolución";
            this.dgvConfSuscNumRes.MinimumWidth = 6;
            this.dgvConfSuscNumRes.Name = "dgvConfSuscNumRes";
            // 
            // dgvConfSuscFecRes
            // 
            this.dgvConfSuscFecRes.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dgvConfSuscFecRes.HeaderText = "F. Resolución";
            this.dgvConfSuscFecRes.MinimumWidth = 6;
            this.dgvConfSuscFecRes.Name = "dgvConfSuscFecRes";
            this.dgvConfSuscFecRes.Width = 97;
            // 
            // dgvConfSuscEmiRCOF
            // 
            this.dgvConfSuscEmiRCOF.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dgvConfSuscEmiRCOF.HeaderText = "RCOF";
            this.dgvConfSuscEmiRCOF.MinimumWidth = 6;
            this.dgvConfSuscEmiRCOF.Name = "dgvConfSuscEmiRCOF";
            this.dgvConfSuscEmiRCOF.ToolTipText = "Emite RCOF ( SI | NO )";
            this.dgvConfSuscEmiRCOF.Width = 61;
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.btnConfGrillaAbajo);
            this.panel4.Controls.Add(this.btnConfGrillaArriba);
            this.panel4.Controls.Add(this.label5);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Margin = new System.Windows.Forms.Padding(2);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(539, 18);
            this.panel4.TabIndex = 8;
            // 
            // btnConfGrillaAbajo
            // 
            this.btnConfGrillaAbajo.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConfGrillaAbajo.Location = new System.Drawing.Point(114, -2);
            this.btnConfGrillaAbajo.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfGrillaAbajo.Name = "btnConfGrillaAbajo";
            this.btnConfGrillaAbajo.Size = new System.Drawing.Size(20, 18);
            this.btnConfGrillaAbajo.TabIndex = 15;
            this.btnConfGrillaAbajo.Text = "↓";
            this.btnConfGrillaAbajo.UseVisualStyleBackColor = true;
            this.btnConfGrillaAbajo.Click += new System.EventHandler(this.btnConfGrillaAbajo_Click);
            // 
            // btnConfGrillaArriba
            // 
            this.btnConfGrillaArriba.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConfGrillaArriba.Location = new System.Drawing.Point(90, -2);
            this.btnConfGrillaArriba.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfGrillaArriba.Name = "btnConfGrillaArriba";
            this.btnConfGrillaArriba.Size = new System.Drawing.Size(20, 18);
            this.btnConfGrillaArriba.TabIndex = 15;
            this.btnConfGrillaArriba.Text = "↑";
            this.btnConfGrillaArriba.UseVisualStyleBackColor = true;
            this.btnConfGrillaArriba.Click += new System.EventHandler(this.btnConfGrillaArriba_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label5.Location = new System.Drawing.Point(0, 0);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(79, 13);
            this.label5.TabIndex = 0;
            this.label5.Text = "  Suscripciones";
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.btnConfAbajo);
            this.panel6.Controls.Add(this.btnConfArriba);
            this.panel6.Controls.Add(this.btnConfAyuda);
            this.panel6.Controls.Add(this.btnConfAgregarSuscriptor);
            this.panel6.Controls.Add(this.btnConfAgregarConexiones);
            this.panel6.Controls.Add(this.btnConfAgregarCert);
            this.panel6.Controls.Add(this.btnConfSalir);
            this.panel6.Controls.Add(this.btnConfGuar);
            this.panel6.Controls.Add(this.cmbConfInstancias);
            this.panel6.Controls.Add(this.label4);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Margin = new System.Windows.Forms.Padding(2);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(183, 384);
            this.panel6.TabIndex = 0;
            // 
            // btnConfAbajo
            // 
            this.btnConfAbajo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnConfAbajo.Location = new System.Drawing.Point(36, 349);
            this.btnConfAbajo.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfAbajo.Name = "btnConfAbajo";
            this.btnConfAbajo.Size = new System.Drawing.Size(33, 31);
            this.btnConfAbajo.TabIndex = 15;
            this.btnConfAbajo.Text = "↓";
            this.btnConfAbajo.UseVisualStyleBackColor = true;
            this.btnConfAbajo.Click += new System.EventHandler(this.btnConfAbajo_Click);
            // 
            // btnConfArriba
            // 
            this.btnConfArriba.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnConfArriba.Location = new System.Drawing.Point(2, 349);
            this.btnConfArriba.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfArriba.Name = "btnConfArriba";
            this.btnConfArriba.Size = new System.Drawing.Size(33, 31);
            this.btnConfArriba.TabIndex = 15;
            this.btnConfArriba.Text = "↑";
            this.btnConfArriba.UseVisualStyleBackColor = true;
            this.btnConfArriba.Click += new System.EventHandler(this.btnConfArriba_Click);
            // 
            // btnConfAyuda
            // 
            this.btnConfAyuda.Location = new System.Drawing.Point(18, 149);
            this.btnConfAyuda.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfAyuda.Name = "btnConfAyuda";
            this.btnConfAyuda.Size = new System.Drawing.Size(138, 31);
            this.btnConfAyuda.TabIndex = 10;
            this.btnConfAyuda.Text = "Ayuda";
            this.btnConfAyuda.UseVisualStyleBackColor = true;
            this.btnConfAyuda.Click += new System.EventHandler(this.btnConfAyuda_Click);
            // 
            // btnConfAgregarSuscriptor
            // 
            this.btnConfAgregarSuscriptor.Location = new System.Drawing.Point(18, 113);
            this.btnConfAgregarSuscriptor.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfAgregarSuscriptor.Name = "btnConfAgregarSuscriptor";
            this.btnConfAgregarSuscriptor.Size = new System.Drawing.Size(138, 31);
            this.btnConfAgregarSuscriptor.TabIndex = 10;
            this.btnConfAgregarSuscriptor.Text = "Agregar Suscriptor";
            this.btnConfAgregarSuscriptor.UseVisualStyleBackColor = true;
            this.btnConfAgregarSuscriptor.Click += new System.EventHandler(this.btnConfAgregarSuscriptor_Click);
            // 
            // btnConfAgregarConexiones
            // 
            this.btnConfAgregarConexiones.Location = new System.Drawing.Point(18, 76);
            this.btnConfAgregarConexiones.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfAgregarConexiones.Name = "btnConfAgregarConexiones";
            this.btnConfAgregarConexiones.Size = new System.Drawing.Size(138, 31);
            this.btnConfAgregarConexiones.TabIndex = 11;
            this.btnConfAgregarConexiones.Text = "Agregar Conexiones";
            this.btnConfAgregarConexiones.UseVisualStyleBackColor = true;
            this.btnConfAgregarConexiones.Click += new System.EventHandler(this.btnAgregarConexiones_Click);
            // 
            // btnConfAgregarCert
            // 
            this.btnConfAgregarCert.Location = new System.Drawing.Point(18, 38);
            this.btnConfAgregarCert.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfAgregarCert.Name = "btnConfAgregarCert";
            this.btnConfAgregarCert.Size = new System.Drawing.Size(138, 31);
            this.btnConfAgregarCert.TabIndex = 12;
            this.btnConfAgregarCert.Text = "Agregar Certificado";
            this.btnConfAgregarCert.UseVisualStyleBackColor = true;
            this.btnConfAgregarCert.Click += new System.EventHandler(this.btnConfAgregarCert_Click);
            // 
            // btnConfSalir
            // 
            this.btnConfSalir.Image = global::PribeVo.Properties.Resources.Home;
            this.btnConfSalir.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnConfSalir.Location = new System.Drawing.Point(18, 250);
            this.btnConfSalir.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfSalir.Name = "btnConfSalir";
            this.btnConfSalir.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.btnConfSalir.Size = new System.Drawing.Size(138, 31);
            this.btnConfSalir.TabIndex = 13;
            this.btnConfSalir.Text = "Ir a principal";
            this.btnConfSalir.UseVisualStyleBackColor = true;
            this.btnConfSalir.Click += new System.EventHandler(this.btnConfSalirConf_Click);
            // 
            // btnConfGuar
            // 
            this.btnConfGuar.Image = global::PribeVo.Properties.Resources.Save;
            this.btnConfGuar.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnConfGuar.Location = new System.Drawing.Point(18, 215);
            this.btnConfGuar.Margin = new System.Windows.Forms.Padding(2);
            this.btnConfGuar.Name = "btnConfGuar";
            this.btnConfGuar.Padding = new System.Windows.Forms.Padding(15, 0, 0, 0);
            this.btnConfGuar.Size = new System.Drawing.Size(138, 31);
            this.btnConfGuar.TabIndex = 14;
            this.btnConfGuar.Text = "         Guardar";
            this.btnConfGuar.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnConfGuar.UseVisualStyleBackColor = true;
            this.btnConfGuar.Click += new System.EventHandler(this.btnConfGuar_Click);
            // 
            // cmbConfInstancias
            // 
            this.cmbConfInstancias.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbConfInstancias.FormattingEnabled = true;
            this.cmbConfInstancias.Items.AddRange(new object[] {
            "0",
            "1",
            "2",
            "3",
            "4",
            "5",
            "6",
            "7",
            "8",
            "9"});
            this.cmbConfInstancias.Location = new System.Drawing.Point(85, 12);
            this.cmbConfInstancias.Margin = new System.Windows.Forms.Padding(2);
            this.cmbConfInstancias.Name = "cmbConfInstancias";
            this.cmbConfInstancias.Size = new System.Drawing.Size(72, 21);
            this.cmbConfInstancias.TabIndex = 9;
            this.cmbConfInstancias.SelectedIndexChanged += new System.EventHandler(this.cmbConfInstancias_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(22, 15);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(50, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Instancia";
            // 
            // panel11
            // 
            this.panel11.Controls.Add(this.panel3);
            this.panel11.Controls.Add(this.panel13);
            this.panel11.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel11.Location = new System.Drawing.Point(0, 0);
            this.panel11.Margin = new System.Windows.Forms.Padding(2);
            this.panel11.Name = "panel11";
            this.panel11.Size = new System.Drawing.Size(736, 504);
            this.panel11.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.rtbPrinLog);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(0, 414);
            this.panel3.Margin = new System.Windows.Forms.Padding(2);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(736, 90);
            this.panel3.TabIndex = 3;
            // 
            // rtbPrinLog
            // 
            this.rtbPrinLog.BackColor = System.Drawing.Color.White;
            this.rtbPrinLog.ContextMenuStrip = this.cmsLogs;
            this.rtbPrinLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtbPrinLog.Font = new System.Drawing.Font("Consolas", 8F);
            this.rtbPrinLog.Location = new System.Drawing.Point(0, 0);
            this.rtbPrinLog.Margin = new System.Windows.Forms.Padding(2);
            this.rtbPrinLog.Name = "rtbPrinLog";
            this.rtbPrinLog.ReadOnly = true;
            this.rtbPrinLog.Size = new System.Drawing.Size(736, 90);
            this.rtbPrinLog.TabIndex = 0;
            this.rtbPrinLog.Text = "";
            // 
            // cmsLogs
            // 
            this.cmsLogs.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmsLogs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1});
            this.cmsLogs.Name = "contextMenuStrip1";
            this.cmsLogs.Size = new System.Drawing.Size(115, 26);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(114, 22);
            this.toolStripMenuItem1.Text = "Limpiar";
            this.toolStripMenuItem1.Click += new System.EventHandler(this.toolStripMenuItem1_Click);
            // 
            // panel13
            // 
            this.panel13.Controls.Add(this.tcPrincipal);
            this.panel13.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel13.Location = new System.Drawing.Point(0, 0);
            this.panel13.Margin = new System.Windows.Forms.Padding(2);
            this.panel13.Name = "panel13";
            this.panel13.Size = new System.Drawing.Size(736, 414);
            this.panel13.TabIndex = 2;
            // 
            // FrmMenuPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(736, 504);
            this.Controls.Add(this.panel11);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "FrmMenuPrincipal";
            this.Text = "Vigía (Acuse Recibo)";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMenuPrincipal_FormClosing);
            this.Load += new System.EventHandler(this.FrmMenuPrincipal_Load);
            this.tpPrincipal.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            this.tcPrincipal.ResumeLayout(false);
            this.tpConfiguraciones.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            this.panel12.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel9.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvConfParam)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel15.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvConfSusc)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            this.panel6.ResumeLayout(false);
            this.panel6.PerformLayout();
            this.panel11.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.cmsLogs.ResumeLayout(false);
            this.panel13.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabPage tpPrincipal;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.TabControl tcPrincipal;
        private System.Windows.Forms.Panel panel11;
        private System.Windows.Forms.Panel panel13;
        private System.Windows.Forms.Button btnPrinIniciar;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TabPage tpConfiguraciones;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Panel panel6;
        private System.Windows.Forms.Panel panel12;
        private System.Windows.Forms.Panel panel15;
        private System.Windows.Forms.DataGridView dgvConfSusc;
        private System.Windows.Forms.DataGridView dgvConfParam;
        private System.Windows.Forms.Button btnConfAgregarSuscriptor;
        private System.Windows.Forms.Button btnConfAgregarConexiones;
        private System.Windows.Forms.Button btnConfAgregarCert;
        private System.Windows.Forms.Button btnConfSalir;
        private System.Windows.Forms.Button btnConfGuar;
        private System.Windows.Forms.ComboBox cmbConfInstancias;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnConfAyuda;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RichTextBox rtbPrinLog;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvConfParamCampo;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.ContextMenuStrip cmsLogs;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Button btnPrueba;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvConfSuscRut;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvConfSuscDV;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvConfSuscDes;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvConfSuscNumRes;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvConfSuscFecRes;
        private System.Windows.Forms.DataGridViewTextBoxColumn dgvConfSuscEmiRCOF;
        private System.Windows.Forms.Button btnConfAbajo;
        private System.Windows.Forms.Button btnConfArriba;
        private System.Windows.Forms.Button btnConfGrillaAbajo;
        private System.Windows.Forms.Button btnConfGrillaArriba;
        private System.Windows.Forms.Button btnPrinModoMonitor;
    }
}
