/*
 * Kinds of attachment; Otro is zero and is the default value, and the rest follow as 1 to 6.
 */
namespace PribeVo.RespondedorEnvio
{
    public enum TipoAdjunto
    {
        Otro=0,
        EnvioDTE,
        DTE,
        RespuestaDTE,
        RESULTADO_ENVIO,
        RecepcionMercaderia,
        SinAdjuntos
    }
}
