// Stand-in helper written for this project: the Spanish description attached to an enum value.
using System;
using System.Reflection;

namespace SIMPLE_API.WS
{
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string valor) { Valor = valor; }
        public string Valor { get; }

        /// <summary>The description of the first enum field with that value that has one, else its name.</summary>
        public static string De(System.Enum valor)
        {
            foreach (FieldInfo f in valor.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
                if (Equals(f.GetValue(null), valor) && f.GetCustomAttribute<StringValueAttribute>() is StringValueAttribute a)
                    return a.Valor;
            return valor.ToString();
        }
    }
}
