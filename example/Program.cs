// The host's part: plays Android starting the app (issue 3 fills it in).
namespace ixreNia.Example
{
    public static class Program
    {
        public static int Main(string[] args) => 0;
    }
}
