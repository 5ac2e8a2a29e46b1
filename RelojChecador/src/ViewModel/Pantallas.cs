/*
 * Assigns each screen a fixed number from 1 to 7.
 */
namespace RelojChecador.ViewModel
{
    public enum Pantallas
    {
        Movimiento = 1,
        Login = 2,
        Bienvenida = 3,
        Sincronizando = 4,
        Configuracion = 5,
        RevisarGafet = 6,
        LoginUsuario = 7,
    }
}
