/*
 * Contract for configuration data that validates itself and reads or writes values by key.
 */
namespace PribeVo.Configuraciones
{
    using System;

    public interface IConfDatos
    {
        bool Validar();
        bool DatosValidos { get; }
        string Obtener(Object nombre);
        void Establecer(Object nombre, Object valor);
    }
}
