namespace ixreNia
{
    /// <summary>
    /// Envelope das respostas próprias do aplicativo, com o conteúdo em Resultado como nas respostas do servidor.
    /// </summary>
    public class RespostaAPI<T>
    {
        public T Resultado { get; set; }

        public RespostaAPI(T resultado)
        {
            Resultado = resultado;
        }
    }
}
