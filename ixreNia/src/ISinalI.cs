/*
 * Contract with one method, Potencia, returning an integer value.
 */
namespace ixreNia
{
    public interface ISinalI
    {
        int Potencia();
    }
}
