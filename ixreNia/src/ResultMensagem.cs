/*
 * Plain holder for one API reply: success flag, message, status code and HTTP status.
 */
namespace ixreNia
{
    public class ResultMensagem
    {
        public bool Return { get; set; }
        public string Msg { get; set; }
        public string Stat { get; set; }

        public string httpstatus { get; set; }
    }
}
