namespace ixreNia
{
    /// <summary>
    /// Envelope das respostas próprias do aplicativo, com o conteúdo em Resultado como nas respostas do servidor.
    /// </summary>
    public class a<T>
    {
        public T Resultado { get; set; }

        public a(T resultado)
        {
            Resultado = resultado;
        }
    }
}
