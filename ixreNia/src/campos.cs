/*
 * Two plain classes that pair a Metadado name with its Dado string.
 */
using SQLite;

public class DadosCadastrados
{
    public string Metadado { get; set; }
    public string Dado { get; set; }
}

public class DadosCadastradosComplemento
{
    public string Metadado { get; set; }
    public string Dado { get; set; }
}
