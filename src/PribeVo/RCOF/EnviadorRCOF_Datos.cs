/*
 * Holds one pending RCOF row loaded by EnviadorRCOF: the stored XML bytes, its accounting date,
 * send sequence and file name, all set in the constructor.
 */
#region USING
using Rentenor.MasterLogs;
using System;
using SIMPLE_API;
using PribeVo.Configuraciones;
#endregion
namespace PribeVo.RCOF
{
	public class EnviadorRCOF_Datos
	{
		/// <summary>
		/// Raw stored bytes, decoded as ISO-8859-1 before parsing.
		/// </summary>
		public byte[] Rcof { get; internal set; }
		public DateTime FechaContable { get; internal set; }
		public int SecuenciaEnvio { get; internal set; }
		public string NombreArchivo { get; internal set; }

		public EnviadorRCOF_Datos(byte[] rcof, DateTime fechaContable, int secuenciaEnvio, string nombreArchivo)
		{
			Rcof = rcof;
			FechaContable = fechaContable;
			SecuenciaEnvio = secuenciaEnvio;
			NombreArchivo = nombreArchivo;
		}
		
	}
}
