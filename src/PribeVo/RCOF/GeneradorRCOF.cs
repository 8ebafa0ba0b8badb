/*
 * Builds one company's daily folio-consumption report (RCOF) from its stored type 39, 41 and 61
 * documents, signs it with the configured X509 certificate and writes it into the pending row of
 * that company's RCOF table. Actualizar runs Consultar, Generar and Guardar in that order on a
 * worker thread. The three steps share state only through instance fields: the accounting date,
 * the parsed documents, the signed XML, and the folio ranges and totals. A date of 1900-01-01 is
 * the sentinel for "nothing to generate", and each step checks it before doing work.
 * GeneradorRCOF_Datos parses one stored document and decides whether it belongs in the report.
 */
using ChileSystems.DTE.Engine.Documento;
using ChileSystems.DTE.Engine.Enum;
using ChileSystems.DTE.Engine.RCOF;
using ChileSystems.DTE.Engine.XML;
using SIMPLE_API;
using SIMPLE_API.CertificadoX509;
using Stimulsoft.Report;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Rentenor;
using Rentenor.MasterLogs;
using Rentenor.Util;
using System.Data.SqlClient;
using PribeVo.Configuraciones;

namespace PribeVo.RCOF
{
    /// <summary>
    /// Not thread-safe per instance: the fields are reused between steps, so one instance should
    /// run a single Actualizar at a time.
    /// </summary>
    class GeneradorRCOF
    {
        /// <summary>
        /// Company identifier, appended to the table names xmlrcof_ and xmlventas_ to pick that
        /// company's tables.
        /// </summary>
        string rut;
        /// <summary>
        /// Documents accepted by Consultar and read by Generar; cleared at each load so repeated
        /// runs do not accumulate rows.
        /// </summary>
        List<GeneradorRCOF_Datos> datos = new List<GeneradorRCOF_Datos>();
        Suscriptor empresa;
        X509 x509;
        Uri uriEsquema;

        /// <summary>
        /// Stays at the 1900-01-01 sentinel until Consultar finds a pending date; Generar and the
        /// early returns compare against this exact value.
        /// </summary>
        DateTime fechaContable = new DateTime(1900, 1, 1);
        ChileSystems.DTE.Engine.RCOF.ConsumoFolios rcof;
        /// <summary>
        /// Signed report bytes; Guardar treats null or empty as nothing to save.
        /// </summary>
        byte[] rcof_xml;
        /// <summary>
        /// Lowest and highest folio per document type; 0 means that type had no documents, because
        /// a Min/Max over an empty set throws and leaves the field untouched.
        /// </summary>
        int rangoInicial39 = 0, rangoFinal39 = 0;
        int rangoInicial41 = 0, rangoFinal41 = 0;
        int rangoInicial61 = 0, rangoFinal61 = 0;
        /// <summary>
        /// Amount totals per type, computed in Generar and stored as text by Guardar.
        /// </summary>
        int total39 = 0;
        int total41 = 0;
        int total61 = 0;

        /// <summary>
        /// Company data, certificate and schema URI are read from Conf.Datos once, at construction.
        /// </summary>
        public GeneradorRCOF(string rut)
        {
            this.rut = rut;
            empresa = Conf.Datos.ObtenerEmpresa(rut);
            x509 = Conf.Datos.X509;
            uriEsquema = Conf.Datos.UriEsquemas;
        }
        /// <summary>
        /// Returns true only when the company is flagged to emit RCOF and Guardar reports a
        /// successful update; otherwise false.
        /// </summary>
        public async Task<bool> Actualizar()
        {
            bool respuesta = false;

            // The flag must be exactly "SI"; any other value, including different casing, skips
            // all work.
            if (empresa.EmiteRCOF != "SI") return respuesta;

            // respuesta is captured by the lambda and set on the worker thread; it is read only
            // after the await completes.
            await Task.Run(() =>
            {
                Consultar();
                Generar();
                respuesta = Guardar();
            });

            return respuesta;
        }
        /// <summary>
        /// Finds the oldest-looking pending accounting date and loads that day's boletas and credit
        /// notes into datos; leaves fechaContable at the sentinel when there is nothing to do.
        /// </summary>
        private void Consultar()
        {
            string msgError;
            // A pending row is one whose trackid is '-1' and whose fecha_creacion is still NULL;
            // Guardar fills fecha_creacion, so a saved date is not picked again.
            string sql = "SELECT TOP(1) fecha_contable FROM " + "xmlrcof_" + rut + " WHERE trackid = '-1' AND fecha_creacion IS NULL" ;
            try
            {
                MasterLog.Agregar("GeneradorRCOF: Consultando fecha contable a generar RCOF del " + rut + ".", false);

                // The value comes back as text and is parsed with Convert.ToDateTime under the
                // current culture; an empty result keeps the sentinel.
                string resultado = Conexion.ObtenerValor(sql, Conf.Datos.CnxRCOF, out msgError);
                if(!String.IsNullOrEmpty(resultado))
                    fechaContable = Convert.ToDateTime(resultado);

            }
            catch (Exception ex)
            {
                MasterLog.Agregar("GeneradorRCOF(61): " + ex.Message, false);
            }

            // Also reached when the first query threw, since the catch leaves fechaContable
            // unchanged.
            if (fechaContable == new DateTime(1900, 1, 1))
                return; //No hay rcof por crear.

            // Filters on fecha_emision using the short date string of the pending date, so the
            // database must read that culture-formatted text as the same day.
            string sqlDtes = "SELECT " + "tipo_sii, numdoc, dte_xml" + " FROM " + "xmlventas_" + rut + " WHERE tipo_sii IN (39,41,61) AND fecha_emision = '" + fechaContable.ToShortDateString() + "'";
            DataTable dtdtes = new DataTable();
            try
            {
                MasterLog.Agregar("GeneradorRCOF: Consultando DTE para generar RCOF '" + fechaContable.ToShortDateString() + "' de la empresa " + rut + ".", false);

                // msgError is set through the out parameter here, or by the catch below, so it is
                // always assigned before the check that follows.
                dtdtes = Conexion.ObtenerDatos(sqlDtes, Conf.Datos.CnxVentas, out msgError);
                MasterLog.Agregar(String.Format("GeneradorRCOF: Se obtuvieron ({0}) dte para generar RCOF.", dtdtes.Rows.Count), false);
            }
            catch (Exception ex)
            {
                MasterLog.Agregar("GeneradorRCOF(77): " + ex.Message, false);
                msgError = ex.Message;
            }
            // A failed query leaves the date pending, so no empty report is saved for it.
            if (!String.IsNullOrEmpty(msgError)) { fechaContable = new DateTime(1900, 1, 1); return; }

            datos.Clear();
            foreach (DataRow fila in dtdtes.Rows)
            {
                try
                {
                    MasterLog.Agregar("GeneradorRCOF: Cargando DTE a memoria de la empresa " + rut + ".", false);
                    // Each row's dte_xml column is cast to byte[]; a row that fails to convert or
                    // parse is logged and skipped without stopping the loop.
                    GeneradorRCOF_Datos dato = new GeneradorRCOF_Datos((byte[])fila["dte_xml"], fechaContable);
                    // Rows parsed but rejected, for example a credit note without a boleta
                    // reference, are dropped silently.
                    if (dato.DatosOK)
                    {
                        datos.Add(dato);
                        MasterLog.Agregar(String.Format("GeneradorRCOF: Carga y creacion exitosa de DTE {0} - {1} de la empresa {2}.", (int)dato.Tipo, dato.Folio, this.rut), false);
                    }
                }
                catch (Exception)
                {
                    MasterLog.Agregar("GeneradorRCOF (95): Error al cargar dte " + rut + " en memoria.", false);
                }
            }
        }
        /// <summary>
        /// Fills the report cover and one summary each for types 39, 41 and 61, then signs the
        /// report into rcof_xml.
        /// </summary>
        private void Generar()
        {
            if (fechaContable == new DateTime(1900, 1, 1))
                return; //No hay rcof por crear.

            // A fresh report object per run; Guardar later reads its Id and SecEnvio.
            rcof = new ChileSystems.DTE.Engine.RCOF.ConsumoFolios();

            List<ChileSystems.DTE.Engine.Documento.DTE> dtes = new List<ChileSystems.DTE.Engine.Documento.DTE>();
            foreach (GeneradorRCOF_Datos d in this.datos)
            {
                dtes.Add(d.DTE);
            }

            DateTime fechaMin;
            // With no accepted documents Min throws, and the report falls back to the accounting
            // date for both start and end.
            try { fechaMin = dtes.Min(x => x.Documento.Encabezado.IdentificacionDTE.FechaEmision); }
            catch (Exception) { fechaMin = fechaContable; }

            DateTime fechaMax;
            try { fechaMax = dtes.Max(x => x.Documento.Encabezado.IdentificacionDTE.FechaEmision); }
            catch (Exception) { fechaMax = fechaContable; }

            rcof.DocumentoConsumoFolios.Caratula.FechaInicio = fechaMin;
            rcof.DocumentoConsumoFolios.Caratula.FechaFinal = fechaMax;
            rcof.DocumentoConsumoFolios.Caratula.FechaResolucion = empresa.FechaResolucion;
            rcof.DocumentoConsumoFolios.Caratula.NroResol = empresa.NumeroResolucion;
            rcof.DocumentoConsumoFolios.Caratula.RutEmisor = empresa.Rut_DV;
            rcof.DocumentoConsumoFolios.Caratula.RutEnvia = x509.Rut_DV;
            // Fixed at "1", which is also the secuencia_envio value Guardar uses to find the row
            // to update.
            rcof.DocumentoConsumoFolios.Caratula.SecEnvio = "1";
            rcof.DocumentoConsumoFolios.Caratula.FechaEnvio = DateTime.Now;

            List<ChileSystems.DTE.Engine.RCOF.Resumen> resum = new List<ChileSystems.DTE.Engine.RCOF.Resumen>();
            
            // Type 39 amounts come from item lines, not header totals: mntExento39 sums MontoItem
            // of lines marked _No_Afectas_o_Exenta and is treated as a VAT-inclusive gross amount,
            // while mntExento39_E sums lines marked _Producto_o_Servicio_Exento.
            int mntExento39 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._39).Sum(x => x.Documento.Detalles.Where(y => y.IndicadorExento == IndicadorFacturacionExencion.IndicadorFacturacionExencionEnum._No_Afectas_o_Exenta).Sum(y => y.MontoItem));
            int mntExento39_E = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._39).Sum(x => x.Documento.Detalles.Where(y => y.IndicadorExento == IndicadorFacturacionExencion.IndicadorFacturacionExencionEnum._Producto_o_Servicio_Exento).Sum(y => y.MontoItem));

            // Splits the gross into net and 19% VAT, each rounded half away from zero. Example:
            // gross 100 gives 100/1.19 = 84.03, so net 84; VAT 84 * 0.19 = 15.96, so 16; total 39
            // = exempt lines + 100.
            int mntNeto39 = (int)Math.Round(mntExento39 / 1.19,0, MidpointRounding.AwayFromZero);
            int mntIva39 = (int)Math.Round((mntNeto39 * 0.19), 0, MidpointRounding.AwayFromZero);

            // Because net and VAT are rounded separately, net plus VAT can differ from the gross
            // by one unit. For example, gross 119 gives net 100, VAT 19 and total 119, but not
            // every gross comes back exactly.
            total39 = mntExento39_E + mntNeto39 + mntIva39;

            // An empty type makes Min and Max throw; the empty catch keeps the previous value,
            // which is 0 on a fresh instance.
            try { rangoInicial39 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._39).Min(x => x.Documento.Encabezado.IdentificacionDTE.Folio); }
            catch (Exception) { }
            try { rangoFinal39 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._39).Max(x => x.Documento.Encabezado.IdentificacionDTE.Folio); }
            catch (Exception) { }

            
            // Issued and used counts are both the number of accepted documents of the type, and no
            // folios are reported as voided.
            ChileSystems.DTE.Engine.RCOF.Resumen r39 = new ChileSystems.DTE.Engine.RCOF.Resumen()
            {
                FoliosAnulados = 0,
                FoliosEmitidos = dtes.Count(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._39),
                FoliosUtilizados = dtes.Count(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._39),
                MntExento = mntExento39_E,
                MntIva = mntIva39,
                MntNeto = mntNeto39,
                MntTotal = total39,
                TasaIVA = 19,
                TipoDocumento = TipoDTE.DTEType._39
            };
            // A range is attached only when both ends are non-zero, so a type with no documents
            // gets a summary without RangoUtilizados.
            if (rangoInicial39 != 0 & rangoFinal39 != 0)
                r39.RangoUtilizados = new List<ChileSystems.DTE.Engine.RCOF.RangoUtilizados>() { new ChileSystems.DTE.Engine.RCOF.RangoUtilizados() { Inicial = rangoInicial39, Final = rangoFinal39 } };

            resum.Add(r39);

            // Type 41 reports only the header exempt amount; net and VAT are fixed at 0, and the
            // total equals the exempt amount.
            int mntExento41 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._41).Sum(x => x.Documento.Encabezado.Totales.MontoExento);
            total41 = mntExento41;

            try { rangoInicial41 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._41).Min(x => x.Documento.Encabezado.IdentificacionDTE.Folio); }
            catch (Exception) { }
            try { rangoFinal41 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._41).Max(x => x.Documento.Encabezado.IdentificacionDTE.Folio); }
            catch (Exception) { }

            ChileSystems.DTE.Engine.RCOF.Resumen r41 = new ChileSystems.DTE.Engine.RCOF.Resumen()
            {
                FoliosAnulados = 0,
                FoliosEmitidos = dtes.Count(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._41),
                FoliosUtilizados = dtes.Count(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._41),
                MntExento = total41,
                MntIva = 0,
                MntNeto = 0,
                MntTotal = total41,
                TasaIVA = 19,
                TipoDocumento = TipoDTE.DTEType._41
            };
            if (rangoInicial41 != 0 & rangoFinal41 != 0)
                r41.RangoUtilizados = new List<ChileSystems.DTE.Engine.RCOF.RangoUtilizados>() { new ChileSystems.DTE.Engine.RCOF.RangoUtilizados() { Inicial = rangoInicial41, Final = rangoFinal41 } };

            resum.Add(r41);
            

            // Credit notes use header totals for net, exempt and VAT; the total is the sum of the
            // header MontoTotal rather than a sum of these parts.
            int mntNeto61 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._61).Sum(x => x.Documento.Encabezado.Totales.MontoNeto);
            int mntExento61 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._61).Sum(x => x.Documento.Encabezado.Totales.MontoExento);
            int mntIva61 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._61).Sum(x => x.Documento.Encabezado.Totales.IVA);

            total61 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._61).Sum(x => x.Documento.Encabezado.Totales.MontoTotal);
            try { rangoInicial61 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._61).Min(x => x.Documento.Encabezado.IdentificacionDTE.Folio); }
            catch (Exception) { }
            try { rangoFinal61 = dtes.Where(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._61).Max(x => x.Documento.Encabezado.IdentificacionDTE.Folio); }
            catch (Exception) { }

            ChileSystems.DTE.Engine.RCOF.Resumen r61 = new ChileSystems.DTE.Engine.RCOF.Resumen()
            {
                FoliosAnulados = 0,
                FoliosEmitidos = dtes.Count(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._61),
                FoliosUtilizados = dtes.Count(x => x.Documento.Encabezado.IdentificacionDTE.TipoDTE == TipoDTE.DTEType._61),
                MntExento = mntExento61,
                MntIva = mntIva61,
                MntNeto = mntNeto61,
                MntTotal = total61,
                TasaIVA = 19,
                TipoDocumento = TipoDTE.DTEType._61
            };
            if (rangoInicial61 != 0 & rangoFinal61 != 0)
                r61.RangoUtilizados = new List<ChileSystems.DTE.Engine.RCOF.RangoUtilizados>() { new ChileSystems.DTE.Engine.RCOF.RangoUtilizados() { Inicial = rangoInicial61, Final = rangoFinal61 } };

            resum.Add(r61);
            rcof.DocumentoConsumoFolios.Resumen = resum;

            // Id is "RCOF_" plus the local time formatted as yyyyMMdd'T'HHmmss; Guardar reuses it
            // as the stored file name.
            rcof.DocumentoConsumoFolios.Id = "RCOF_" + DateTime.Now.ToString("yyyyMMdd'T'HHmmss");

            // Signs with the configured certificate, passing a relative "out\temp\" path; the
            // returned bytes are what Guardar persists.
            rcof_xml = rcof.Firmar(x509.Certificado, "out\\temp\\", "");
        }
        
        /// <summary>
        /// Writes the signed report and its figures into the pending row for this date and
        /// sequence, and returns true only when the update reports no error.
        /// </summary>
        private bool Guardar()
        {
            // Covers both the sentinel case, where Generar never signed anything, and a signing
            // call that returned no bytes.
            if (rcof_xml == null || rcof_xml.Length == 0)
                return false;

            //Actualizar la base
            string rango39 = String.Format("{0}-{1}", rangoInicial39, rangoFinal39);
            // Ranges are stored as "initial-final" text, so a type with no documents is saved as
            // "0-0".
            string rango41 = String.Format("{0}-{1}", rangoInicial41, rangoFinal41);
            string rango61 = String.Format("{0}-{1}", rangoInicial61, rangoFinal61);

            // estado_sii becomes 1 and trackid stays '-1', while the non-NULL fecha_creacion is
            // what takes the row out of Consultar's pending set.
            string sql = String.Format(@"
                            UPDATE xmlrcof_{0} SET 
                                rcof_xml = @rcof_xml, 
                                fecha_creacion = @fecha_creacion,
                                nombre_archivo = @nombre_archivo,
                                cant39 = @cant39, 
                                cant41 = @cant41, 
                                cant61 = @cant61,    
                                total39 = @total39,
                                total41 = @total41,
                                total61 = @total61,
                                estado_sii = 1,
                                trackid = '-1'
                            WHERE 
                                fecha_contable = @fecha_contable
                            AND secuencia_envio = @secuencia_envio
                           ", rut);


            string msgError = "";
            List<SqlParameter> param = new List<SqlParameter>();
            param.Add(new SqlParameter("@rcof_xml", rcof_xml));
            // Creation time and totals are passed as strings, with the date formatted by the
            // current culture.
            param.Add(new SqlParameter("@fecha_creacion", DateTime.Now.ToString()));
            param.Add(new SqlParameter("@nombre_archivo", rcof.DocumentoConsumoFolios.Id + ".xml"));
            param.Add(new SqlParameter("@cant39", rango39));
            param.Add(new SqlParameter("@cant41", rango41));
            param.Add(new SqlParameter("@cant61", rango61));
            param.Add(new SqlParameter("@total39", total39.ToString()));
            param.Add(new SqlParameter("@total41", total41.ToString()));
            param.Add(new SqlParameter("@total61", total61.ToString()));
            // Must match the text form Consultar read, or the WHERE clause updates no row.
            param.Add(new SqlParameter("@fecha_contable", fechaContable.ToShortDateString()));
            param.Add(new SqlParameter("@secuencia_envio", rcof.DocumentoConsumoFolios.Caratula.SecEnvio));

            Conexion.ObtenerValor(sql, Conf.Datos.CnxRCOF, param, CommandType.Text, out msgError);

            // An update that matches no row still returns no error message, so it is reported as
            // success.
            if (String.IsNullOrEmpty(msgError))
            {
                MasterLog.Agregar(String.Format("GeneradorRCOF: Se ha generado correctamente RCOF, fecha contable '{0}'.", fechaContable), false);
                return true;
            }
            MasterLog.Agregar(String.Format("GeneradorRCOF: Error al guardar RCOF, fecha contable '{0}'. {1}", fechaContable, msgError), false);
            return false;
        }
    }
    /// <summary>
    /// One stored document decoded and classified; DatosOK is true only for a boleta of type 39 or
    /// 41, or a type 61 credit note referencing a boleta, emitted on the requested day.
    /// </summary>
    public class GeneradorRCOF_Datos
    {
        /// <summary>
        /// Stays null when deserialization fails; the catch then leaves DatosOK false.
        /// </summary>
        public ChileSystems.DTE.Engine.Documento.DTE DTE { get; private set; } = null;

        public string Folio { get; private set; }
        public TipoDTE.DTEType Tipo { get; private set; }

        public bool DatosOK { get; private set; } = false;
        /// <summary>
        /// Set for credit notes with at least one reference of type "BoletaElectronica" or
        /// "BoletaExentaElectronica".
        /// </summary>
        public bool NC_Valida { get; private set; } = false;

        /// <summary>
        /// Emission date read from the TED block, not the accounting date passed in, which is used
        /// only for comparison.
        /// </summary>
        public DateTime FechaContable { get; private set; } = new DateTime(1900, 1, 1);

        public GeneradorRCOF_Datos(byte[] dte, DateTime fechaContable)
        {
            try
            {
                // Stored bytes are decoded as ISO-8859-1 before XML deserialization.
                string xml = Encoding.GetEncoding("ISO-8859-1").GetString(dte);

                DTE = XmlHandler.DeserializeFromString<ChileSystems.DTE.Engine.Documento.DTE>(xml);
                // Folio, type and date come from the TED data, so a document missing that block
                // throws and is rejected through the catch.
                Folio = DTE.Documento.TED.DatosBasicos.FolioDTE.ToString();
                Tipo = DTE.Documento.TED.DatosBasicos.TipoDTE;
                FechaContable = DTE.Documento.TED.DatosBasicos.FechaEmision;

                //LOGICA INCLUYE NC
                if(Tipo == TipoDTE.DTEType._61)
                {
                    // A credit note with a null Referencias list throws here and ends up rejected.
                    foreach(Referencia r in DTE.Documento.Referencias)
                    {
                        if(r.TipoDocumento == "BoletaElectronica")
                        {
                            NC_Valida = true;
                        }
                        if (r.TipoDocumento == "BoletaExentaElectronica")
                        {
                            NC_Valida = true;
                        }
                    }

                    // DTE cannot be null at this point, since deserialization either succeeded or
                    // threw, so only NC_Valida decides.
                    if (DTE != null && NC_Valida)
                    {
                        DatosOK = true;
                    }
                    // Dates are compared by short date string, so time of day is ignored but both
                    // sides use the current culture.
                    if(FechaContable.ToShortDateString() != fechaContable.ToShortDateString())
                    {
                        DatosOK = false;
                    }
                }
                //LOGICA INCLUYE BOLETAS
                else
                {
                    // Any type other than 39 or 41 on this branch stays rejected.
                    if (DTE != null && (Tipo == TipoDTE.DTEType._39 | Tipo == TipoDTE.DTEType._41))
                    {
                        DatosOK = true;
                    }
                    // A boleta emitted on another day is rejected even if it was stored under this
                    // date.
                    if (FechaContable.ToShortDateString() != fechaContable.ToShortDateString())
                    {
                        DatosOK = false;
                    }
                }
               
            }
            catch (Exception ex)
            {
                // Any parse or access error only logs; the object is still returned, with DatosOK
                // false.
                MasterLog.Agregar("GeneradorRCOF_Datos (55): Error al cargar los datos DTE. " + ex.Message + ".", false);
            }
        }
    }
}
