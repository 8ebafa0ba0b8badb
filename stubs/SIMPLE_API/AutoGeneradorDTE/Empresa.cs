// Stand-in for SIMPLE_API.AutoGeneradorDTE.Empresa, written for this project: the issuing company's identity and SII resolution.
using System;

namespace SIMPLE_API.AutoGeneradorDTE
{
    public class Empresa
    {
        /// <summary>RUT without DV, e.g. "10000001".</summary>
        public string Rut { get; set; }

        public string DV { get; set; }

        public string RazonSocial { get; set; }

        public int NumeroResolucion { get; set; }

        public DateTime FechaResolucion { get; set; }

        /// <summary>"10000001-9".</summary>
        public string Rut_DV => Rut + "-" + DV;
    }
}
