/*
 * Opens the device email composer addressed to one support recipient with a fixed subject, and
 * returns false if any exception is thrown while opening it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ixreNia.Classes
{
    public static class emailclass
    {
        public static async Task<bool> SendEmail()
        {
            var recipients = new List<string>
            {
                "suporte@capturaapp.example"
            };
            try
            {
                var message = new EmailMessage
                {
                    Subject = "Suporte Captura Mobile",
                    To = recipients
                };
                await Email.ComposeAsync(message).ConfigureAwait(true);
            }
            catch (FeatureNotSupportedException)
            {
                // Reached when the device has no email support; every other exception maps to the
                // same false in the next catch.
                return false;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
