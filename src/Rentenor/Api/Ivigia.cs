/*
 * Contracts for a component that starts, stops with a Boolean result and raises a parameterless
 * event, and for two menu initialization steps.
 */
namespace Rentenor.Api
{
    using System;
    interface Ivigia
    {
        void Iniciar();
        Boolean Detener();
        
        event Action Notificar;
    }
    
    interface IvigiaMenuPrincipal
    {
        void InicializacionConf();
        void InicializacionCont();
    }
}
