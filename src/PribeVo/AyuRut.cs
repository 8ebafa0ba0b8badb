namespace PribeVo
{
    /// <summary>
    /// Reads the number of a rut written as "12345678-9" (dots allowed).
    /// </summary>
    internal class AyuRut
    {
        internal int Numero { get; private set; }

        internal AyuRut(string rutDv)
        {
            Numero = int.Parse(rutDv.Split('-')[0].Replace(".", ""));
        }
    }
}
