/*
 * Resends boletas (types 39 and 41) whose trackid is '-1' to the SII, but only for the company
 * RUTs in a fixed list. Consultar loads each row and writes its XML to a dated folder through
 * ReenvioBoletasDatos. Empaquetar builds an envelope for each with EmpaquetadorBoletas and records
 * the schema validation result. Reenviar submits each valid envelope through EnvioBoleta.Enviar
 * and writes the returned trackid, estado_sii, envioDTEID and motivo_sii to the sales table. The
 * steps share the datos list and must run in this order.
 */
using ChileSystems.DTE.Engine.Documento;
using ChileSystems.DTE.Engine.XML;
using ChileSystems.DTE.WS.EnvioBoleta;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Media;
using Rentenor.MasterLogs;
using Rentenor.Util;
using PribeVo.Configuraciones;
using SIMPLE_API.AutoGeneradorDTE;
using SIMPLE_API.CertificadoX509;
using SIMPLE_API.WS.EnvioBoleta;

namespace PribeVo
{
    public class ReenvioBoletas
    {
        //variable de la clase
        private string rut = null;
        /// <summary>
        /// Root for this RUT's resend files; each ReenvioBoletasDatos adds a dated subfolder
        /// beneath it.
        /// </summary>
        private Uri uriReenviosRut = null;
        /// <summary>
        /// Cleared and refilled by Consultar, then read by Empaquetar and Reenviar.
        /// </summary>
        private List<ReenvioBoletasDatos> datos = new List<ReenvioBoletasDatos>();
        private Suscriptor empresa = null;
        private X509 x509 = null;
        private Uri uriEsquema = null;

        //Constructor
        public ReenvioBoletas(string rut)
        {
            this.rut = rut;
            this.empresa = Conf.Datos.ObtenerEmpresa(rut);
            this.x509 = Conf.Datos.X509;
            this.uriEsquema = Conf.Datos.UriEsquemas;
            // variables utilizadas
            this.uriReenviosRut = new Uri(Path.Combine(Conf.uriRaiz.LocalPath, "Reenvios", rut));
            // directorio para xml dte consultados
            Directory.CreateDirectory(uriReenviosRut.LocalPath);
        }

        //Metodos publicos de la clase
        public async System.Threading.Tasks.Task<bool> Actualizar()
        {
            // Only these exact RUT strings run the resend; the comparison is plain string
            // equality, so the format must match exactly.
            List<string> rutValidos = new List<string>{ "10000001", "10000002", "10000003", "10000004", "10000005", "10000006", "10000007"};

            if (!rutValidos.Exists(x => x == rut))
                return false;

            // All three steps run on a thread-pool thread, in order.
            await System.Threading.Tasks.Task.Run(() =>
            {
                this.Consultar();
                this.Empaquetar();
                this.Reenviar();
            });
            // Returns false here as well as in the early exit, so the return value does not show
            // whether any boleta was resent.
            return false;
        }

        //metodos privados de la clase
        /// <summary>
        /// Metodo que consulta las boletas sin trackid y las carga en memoria
        /// </summary>
        private void Consultar()
        {
            // A row leaves this selection only when Reenviar writes it a trackid other than -1.
            string sql = "SELECT tipo_sii, numdoc, dte_xml FROM xmlventas_" + rut + " WHERE trackid = '-1' AND tipo_sii IN (39,41) ";
            DataTable dtOrigen = new DataTable();
            
            try
            {
                MasterLog.Agregar("ReenvioBoletas: Consultando boletas a reenviar de la empresa " + rut + ".", false);
                string log;
                dtOrigen = Conexion.ObtenerDatos(sql, Conf.Datos.CnxVentas, out log);
                MasterLog.Agregar($"ReenvioBoletas: Se obtuvieron ({dtOrigen.Rows.Count}) boleta(s) para reenviar de la empresa {rut}.", false);
            }
            catch (Exception ex)
            {
                MasterLog.Agregar("ReenvioBoletas(76): " + ex.Message, false);
            }

            // Cleared so items from an earlier run on the same instance are not resent.
            datos.Clear();
            foreach (DataRow r in dtOrigen.Rows)
            {
                try
                {
                    MasterLog.Agregar("ReenvioBoletas: Cargando boleta a memoria de la empresa "+ rut + ".", false);
                    //cargar variables en clase para luego generar los sobres de boletas
                    ReenvioBoletasDatos dato = new ReenvioBoletasDatos((byte[])r["dte_xml"], r["tipo_sii"].ToString(), r["numdoc"].ToString(), uriReenviosRut);
                    datos.Add(dato);
                    MasterLog.Agregar("ReenvioBoletas: Carga y creacion exitosa de boleta " + r["tipo_sii"].ToString() + " - " + r["numdoc"].ToString() + " de la empresa " + rut + ".", false);
                }
                catch (Exception)
                {
                    // A row that fails to load is only logged; its trackid stays '-1', so it is
                    // picked up on the next run.
                    MasterLog.Agregar("ReenvioBoletas(92): Error al cargar boleta " + r["tipo_sii"].ToString() + "-" + r["numdoc"].ToString() + "-" +  rut + " en memoria.", false);
                }
            }
        }

        /// <summary>
        /// empaquetar dte para sii
        /// </summary>
        private void Empaquetar()
        {
            //generar paquetes de las boletas cargadas
            foreach (ReenvioBoletasDatos d in datos)
            {
                try
                {
		            MasterLog.Agregar("ReenvioBoletas: Generando sóbre boleta (" + Path.GetFileName(d.UriBoleta.LocalPath) + ").", false);
                    //genera  paquetes
                    EmpaquetadorBoletas empa = new EmpaquetadorBoletas(empresa, x509.Certificado, d.UriReenviosRutFecha, uriEsquema);
                    // The out flag records whether the envelope passed schema validation, and a
                    // fixed RUT string is passed as the third argument.
                    d.UriPaquete = empa.EmpaquetarBoleta(d.UriBoleta, out bool resultadoValidacionEsquemas, "60803000-K");
                    d.PaqueteID = empa.Paquete.SetDTE.Id;
                    d.ResultadoValidacionEsquemas = resultadoValidacionEsquemas;
                    MasterLog.Agregar("ReenvioBoletas: Sóbre generado correctamente (" + Path.GetFileName(d.UriPaquete.LocalPath) + ").", false);
                }
                catch (Exception ex)
                {
                    // Marking the boleta invalid makes Reenviar skip it, so its possibly null
                    // UriPaquete is never read there.
                    d.ResultadoValidacionEsquemas = false;
                    MasterLog.Agregar("ReenvioBoletas: Error al generar el sóbre (" + Path.GetFileName(d.UriBoleta.LocalPath) + "). "+ ex.Message +".", false);
                    continue;
                }
            }
        }

        /// <summary>
        /// metodo que envia el sobre de boletas al sii y actualiza los datos en xml de ventas
        /// </summary>
        private void Reenviar()
        {
            foreach (ReenvioBoletasDatos d in datos)
            {
                try
                {
                    //se valida antes si cumple con el esquema el archivo
                    if (!d.ResultadoValidacionEsquemas) continue;

                    string log = string.Empty;
                    bool produccion = Conf.Datos.Produccion == "SI";

                    //envia sobre de boletas a sii
                    MasterLog.Agregar("ReenvioBoletas: Realizando reenvio de sóbre (" + Path.GetFileName(d.UriPaquete.LocalPath) + ").", false);
                    // The last argument is a file path named tknBoletas.dat inside the day's
                    // folder; produccion selects the mode passed to the service call.
                    EnvioBoletaResult respuestaSii = ChileSystems.DTE.WS.EnvioBoleta.EnvioBoleta.Enviar(empresa, d.UriPaquete.LocalPath, x509, produccion, out log, d.UriReenviosRutFecha.LocalPath + "tknBoletas.dat");
                    MasterLog.Agregar($"ReenvioBoletas: Reenvio de sóbre ({Path.GetFileName(d.UriPaquete.LocalPath)}), respuesta del SII {respuestaSii.trackid}. Estado: {respuestaSii.Glosa}.", false);

                    //valida que contenga el trackid
                    if (respuestaSii == null)
                        continue;
                    // A trackid of -1 leaves the database untouched, so the boleta is tried again
                    // next run.
                    if (respuestaSii.trackid == -1)
                        continue;

                    //registrar estado del dte en ventas
                    string estSii = "2"; //aceptado
                    // The default is "2". Any negative trackid, or any of the listed states, gives
                    // "5". For example, trackid -3 gives "5", a positive trackid with
                    // EnvioRechazado gives "5", and a positive trackid with any other state stays
                    // "2".
                    if (respuestaSii.trackid < 0 ||
                        respuestaSii.enumEstadoEnvioBoleta == EnumEstadoEnvioBoleta.EstadoEnvioBoleta.RechazadoPorFormatoXmlDatosMalFormados ||
                        respuestaSii.enumEstadoEnvioBoleta == EnumEstadoEnvioBoleta.EstadoEnvioBoleta.RechazadoPorFormatoRequerimientoSinNodosDeEntrada ||
                        respuestaSii.enumEstadoEnvioBoleta == EnumEstadoEnvioBoleta.EstadoEnvioBoleta.RechazadoPorFormatoErrorInternoDeAplicacion ||
                        respuestaSii.enumEstadoEnvioBoleta == EnumEstadoEnvioBoleta.EstadoEnvioBoleta.EnvioRechazadoPorErrorSchema ||
                        respuestaSii.enumEstadoEnvioBoleta == EnumEstadoEnvioBoleta.EstadoEnvioBoleta.ErrorEnElArchivoAdjunto ||
                        respuestaSii.enumEstadoEnvioBoleta == EnumEstadoEnvioBoleta.EstadoEnvioBoleta.RequiereAtención ||
                        respuestaSii.enumEstadoEnvioBoleta == EnumEstadoEnvioBoleta.EstadoEnvioBoleta.EnvioRechazado)
                        estSii = "5"; //rechazado

                    //beep
                    SystemSounds.Beep.Play();

                    // Any trackid reaching here is stored, including negatives other than -1, so
                    // the row leaves the '-1' selection. These are two separate updates: if the
                    // second throws, the catch only logs it and the new trackid remains.
                    string sqlTkId = string.Format("UPDATE  xmlventas_{0} SET trackid = '{1}' WHERE tipo_sii = {2} AND numdoc = {3}", rut, respuestaSii.trackid, d.Tipo_sii, d.Numdoc);
                    Rentenor.Util.Conexion.EjecutarQuery(sqlTkId, Conf.Datos.CnxVentas, out log);

                    //actualiza el estado en ventas
                    string sql = "UPDATE  xmlventas_" + rut + " SET estado_sii = " + estSii + ", envioDTEID = '" + d.PaqueteID + "' , motivo_sii ='" + respuestaSii.enumEstadoEnvioBoleta.GetStringValue() + "' WHERE tipo_sii = " + d.Tipo_sii + " AND numdoc = " + d.Numdoc + "";
                    // motivo_sii stores the enum's string value, and envioDTEID stores the
                    // envelope ID set by Empaquetar.
                    Rentenor.Util.Conexion.EjecutarQuery(sql, Conf.Datos.CnxVentas, out log);

                }
                catch (Exception ex)
                {
                    MasterLog.Agregar("ReenvioBoletas: Error al enviar sóbre (" + Path.GetFileName(d.UriPaquete.LocalPath) + "). " + ex.Message + ".", false);
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Holds one boleta to resend. The constructor writes its bytes to disk, and Empaquetar fills
    /// the package fields.
    /// </summary>
    class ReenvioBoletasDatos
    {
        //variables
        private byte[] boleta;
        private string tipo_sii;
        private string numdoc;
        private string paqueteID;
        private Uri uriBoleta;
        private Uri uriPaquete;
        private Uri uriReenviosRutFecha;
        private bool resultadoValidacionEsquemas;

        public ReenvioBoletasDatos(byte[] dte, string tipo_sii, string numdoc, Uri uriReenviosRut)
        {
            boleta = dte;
            this.tipo_sii = tipo_sii;
            this.numdoc = numdoc;
            // ToShortDateString uses the current culture's short date pattern, so the folder name
            // depends on machine settings. The trailing backslash keeps the later Path.Combine and
            // the token path inside the folder.
            UriReenviosRutFecha = new Uri(Path.Combine(uriReenviosRut.LocalPath, DateTime.Now.ToShortDateString() + "\\"));
            // The file name is "boleta_<tipo_sii>_<numdoc>.xml"; loading the same boleta twice on
            // one day overwrites the file.
            uriBoleta = new Uri(Path.Combine(UriReenviosRutFecha.LocalPath, "boleta_" + tipo_sii + "_" + numdoc + ".xml"));

            // directorio para las boletas a reenviar
            Directory.CreateDirectory(UriReenviosRutFecha.LocalPath);

            //escribir byte en archivo
            File.WriteAllBytes(uriBoleta.LocalPath, dte);
        }
        //get y set 
        public byte[] Boleta { get => boleta; set => boleta = value; }
        public string Tipo_sii { get => tipo_sii; set => tipo_sii = value; }
        public string Numdoc { get => numdoc; set => numdoc = value; }
        public Uri UriBoleta { get => uriBoleta; }
        public Uri UriPaquete { get => uriPaquete; set => uriPaquete = value; }
        public Uri UriReenviosRutFecha { get => uriReenviosRutFecha; set => uriReenviosRutFecha = value; }
        public string PaqueteID { get => paqueteID; set => paqueteID = value; }
        public bool ResultadoValidacionEsquemas { get => resultadoValidacionEsquemas; set => resultadoValidacionEsquemas = value; }


        //metodos publicos de la clase
        public string NombreArchivo()
        {
            string respuesta = string.Empty;
            try 
            {
                respuesta = Path.GetFileName(this.UriPaquete.LocalPath);
            }
            catch (Exception)
            {
            }
            finally 
            {
                if (respuesta == null)
                    respuesta = string.Empty;
            }

            return respuesta;
        }

    }
}
