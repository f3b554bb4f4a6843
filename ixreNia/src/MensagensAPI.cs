/*
 * Builds canned JSON replies: each method serializes a RespostaAPI that wraps one ResultMensagem,
 * one for a failed database connection and one for unavailable data. Task.FromResult is already
 * complete, so the await returns at once.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ixreNia
{
    public static class MensagensAPI
    {
        public static async Task<string> ErroConexaoBanco()
        {
            return await Task.FromResult(JsonConvert.SerializeObject(
new RespostaAPI<List<ResultMensagem>>(new List<ResultMensagem>()
{
    new ResultMensagem(){Return = false, Stat = "999", Msg ="Error Establishing a Database Connection", httpstatus="200"}
}))).ConfigureAwait(true);

        }
        public static async Task<string> RegistroNaoExiste()
        {
            return await Task.FromResult(JsonConvert.SerializeObject(
new RespostaAPI<List<ResultMensagem>>(new List<ResultMensagem>()
{
    new ResultMensagem(){Return = false, Stat = "000", Msg="Informacao Indisponivel", httpstatus = "404"}
}))).ConfigureAwait(true);
        }



    }
}
