/*
 * Contract for starting a default camera asynchronously, yielding a string.
 */
using System.Threading.Tasks;

namespace ixreNia
{
    public interface ICameraDefault
    {
        Task<string> IniciaCameraDef();
    }
}
