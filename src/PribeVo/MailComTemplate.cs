/*
 * Builds the HTML body of the notification mail. The body is a fixed block with a four-row table
 * showing the document type, folio, sender and receiver, followed by the lookup code. Each
 * inserted value goes through WebUtility.HtmlEncode, so characters such as < or & in a company
 * name appear as text. Names are upper-cased before they are encoded.
 */
using System.Net;
using PribeVo.Configuraciones;
namespace PribeVo
{
    /// <summary>
    /// Has only static members and keeps no state.
    /// </summary>
    public class MailComTemplate
    {
        #region ObtenerHTML
        /// <summary>
        /// nombRemi and nombDest must not be null, because ToUpper is called on them. tipo_sii,
        /// folio and codigo may be null, since HtmlEncode returns null and the concatenation treats
        /// it as empty. For example, "a&amp;b ltda" is shown as A&amp;amp;B LTDA.
        /// </summary>
        public static string ObtenerHTML(string tipo_sii, string folio, string nombRemi, string nombDest, string codigo)
        {
            string html = @"
            <div style="" font: normal 12px /150% Arial, Helvetica, sans-serif; background: #fff; overflow: hidden; -webkit-border-radius: 3px; -moz-border-radius: 3px; border-radius: 3px; max-width: 500px;"">
            <p>Saludos cordiales.</p>
            <p>Se ha generado un documento electrónico a su nombre. A continuación más detalles:</p>
  
            <table style = "" border-collapse: collapse; text-align: left; width: 100%;"" cellpadding=""3px"">
                <tr style = "" border: 1px solid #DEDDDD;"" >
                    <td style="" background-color: #007bff; color:#FFFFFF; font-size: 12px; font-weight: bold; text-align:left;"">Tipo DTE</td>
                    <td style = "" color: #4D4D4D; font-size: 12px; font-weight: normal; text-align: left; border-left: 1px solid #ececec; padding-left: 10px;"" >" + WebUtility.HtmlEncode(tipo_sii) + @"</td>
                </tr>
                <tr style = "" border: 1px solid #DEDDDD;"" >
                    <td style="" background-color: #007bff; color:#FFFFFF; font-size: 12px; font-weight: bold; text-align:left;"">Folio</td>
                    <td style = "" color: #4D4D4D; font-size: 12px; font-weight: normal; text-align: left; border-left: 1px solid #ececec; padding-left: 10px;"" >" + WebUtility.HtmlEncode(folio) + @"</td>
                </tr>
                <tr style = "" border: 1px solid #DEDDDD;"" >
                    <td style="" background-color: #007bff; color:#FFFFFF; font-size: 12px; font-weight: bold; text-align:left;"">De</td>
                    <td style = "" color: #4D4D4D; font-size: 12px; font-weight: normal; text-align: left; border-left: 1px solid #ececec; padding-left: 10px;"" >" + WebUtility.HtmlEncode(nombRemi.ToUpper()) + @"</td>
                </tr>
                <tr style = "" border: 1px solid #DEDDDD;"" >
                    <td style="" background-color: #007bff; color:#FFFFFF; font-size: 12px; font-weight: bold; text-align:left;"">Para</td>
                    <td style = "" color: #4D4D4D; font-size: 12px; font-weight: normal; text-align: left; border-left: 1px solid #ececec; padding-left: 10px;"" >" + WebUtility.HtmlEncode(nombDest.ToUpper()) + @"</td>
                </tr>
            </table>
            <p>
        
            </p>
            <p>Puede consultar por la emisión automática de este documento, presentando el siguiente código: <b>" + WebUtility.HtmlEncode(codigo) + @"</b></p>
            <br>
            <div>
                <p style = "" font-style:italic"" > Este correo fue generado automáticamente por Peldarex ERP.</p>
                    <div style = "" border:1px solid #b1b1b1"" ></ div >
    
                    <p> Sistema de información</p>
            </div>
            </div>
            ";
            // The leading newline and the indentation inside the verbatim literal are part of the
            // returned string.
            return html;
        }
        #endregion

        #region EsCertificacion
        /// <summary>
        /// Returns a paragraph noting a certification test mail whenever Conf.Datos.Produccion is
        /// anything other than "SI", and an empty string in production.
        /// </summary>
        private static string EsCertificacion()
        {
            string respuesta = string.Empty;
            if (Conf.Datos.Produccion != "SI") respuesta = "<p> Nota: Este es un correo de pruebas de cerificación.</p>";

            return respuesta;
        }
        #endregion
    }
}
