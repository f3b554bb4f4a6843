/*
 * Contract with one method returning a photo rotation value as an integer.
 */
namespace ixreNia
{
    public interface IRotacaoFoto
    {
        int RotacaoFoto();
    }
}
