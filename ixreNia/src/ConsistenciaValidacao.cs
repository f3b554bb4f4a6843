/*
 * Checks typed field values: CPF and CNPJ by recomputing their two check digits with one shared
 * modulus-11 routine that differs only in length and top weight, a date by exact ddMMyyyy parse,
 * and an e-mail by a single pattern.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace ixreNia
{
    /// <summary>
    /// Consistências dos campos digitados: CPF e CNPJ (dígitos verificadores), data (ddMMyyyy) e e-mail.
    /// </summary>
    public static class ConsistenciaValidacao
    {
        #region CPF e CNPJ
        public static bool ValidarCPF(string cpf)
        {
            return ValidaDigitos(cpf, 11, 11);
        }

        public static bool ValidarCNPJ(string cnpj)
        {
            return ValidaDigitos(cnpj, 14, 9);
        }

        //Recalcula os dois dígitos verificadores (módulo 11, pesos de 2 até cPesoMaximo a partir da direita)
        private static bool ValidaDigitos(string cNumero, int cTamanho, int cPesoMaximo)
        {
            // The all-same-digits test is needed because such numbers pass the arithmetic: for
            // "11111111111" the first sum is 54, 54 % 11 = 10, digit 1, then 65 % 11 = 10, digit 1
            // again.
            if (cNumero == null || cNumero.Length != cTamanho || !cNumero.All(c => c >= '0' && c <= '9') || cNumero.Distinct().Count() == 1)
            {
                return false;
            }
            string cBase = cNumero.Substring(0, cTamanho - 2);
            for (int cDigito = 0; cDigito < 2; cDigito++)
            {
                int cSoma = 0, cPeso = 2;
                for (int i = cBase.Length - 1; i >= 0; i--)
                {
                    cSoma += (cBase[i] - '0') * cPeso;
                    // Weights climb from 2 and wrap to 2 after cPesoMaximo. For a CPF (top 11) the
                    // 9 and 10 digits never wrap; for a CNPJ (top 9) the weights run 2..9 and then
                    // restart.
                    cPeso = cPeso == cPesoMaximo ? 2 : cPeso + 1;
                }
                // The first computed digit is appended before the second pass, so the second check
                // digit also covers it.
                cBase += (cSoma % 11 < 2 ? 0 : 11 - cSoma % 11).ToString(CultureInfo.InvariantCulture);
            }
            return cBase == cNumero;
        }
        #endregion

        #region Data e E-mail
        public static bool ValidaCampoData(string cData)
        {
            return DateTime.TryParseExact(cData, "ddMMyyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);
        }

        public static bool ValidaEmail(string cEmail)
        {
            // The trimmed value needs exactly one @ and no whitespace, with at least one dot after
            // the @.
            return cEmail != null && Regex.IsMatch(cEmail.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
        #endregion
    }
}
