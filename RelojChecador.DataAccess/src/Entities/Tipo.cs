/*
 * Enumerates movement kinds (entry, exit and absence), numbered from one.
 */
namespace RelojChecador.DataAccess.Entities
{
    public enum Tipo
    {
        /// <summary>
        /// default(Tipo) is 0, which matches no member.
        /// </summary>
        Entrada=1,
        Salida=2,
        Falta=3
    }
}
