/*
 * Warns the user with a modal alert when the phone is low on power and not charging. The alert
 * comes either when energy saver turns on, through the subscribed handler, or from a direct check
 * of the charge level.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ixreNia
{
    public static class Bateria
    {
        /// <summary>
        /// Only subscribes the handler. Each call adds another handler, so calling it twice shows
        /// the alert twice per change.
        /// </summary>
        public static void EnergySaverTest()
        {
            Battery.EnergySaverStatusChanged += OnEnergySaverStatusChanged;
        }
        static void OnEnergySaverStatusChanged(object sender, EnergySaverStatusChangedEventArgs e)
        {
            if (e.EnergySaverStatus == EnergySaverStatus.On && Battery.State != BatteryState.Charging)
            {
                // The event can arrive off the UI thread, so the alert is posted to the main
                // thread.
                Device.BeginInvokeOnMainThread(async () =>
                    await Application.Current.MainPage.DisplayAlert("BATERIA DESCARREGADA", "SEU SMARTPHONE ESTÁ COM POUCA BATERIA, FAVOR CONECTÁ-LO NO CARREGADOR!. ISTO PODE PREJUDICAR O DESEMPENHO DESTE APLICATIVO", "ENTENDI").ConfigureAwait(false));
            }
        }
        #region metodos de coleta
        public static void BateriaAbaixode20PorCento()
        {
            // ChargeLevel runs from 0.0 to 1.0, so 0.2 is 20%. For example, 0.15 while discharging
            // shows the alert, and 0.15 while charging does not.
            if (Battery.ChargeLevel < 0.2 && Battery.State != BatteryState.Charging)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await Application.Current.MainPage.DisplayAlert("BATERIA DESCARREGADA", "SEU SMARTPHONE ESTÁ COM POUCA BATERIA, FAVOR CONECTÁ-LO NO CARREGADOR!. ISTO PODE PREJUDICAR O DESEMPENHO DESTE APLICATIVO", "ENTENDI").ConfigureAwait(false));
            }
        }
        #endregion
    }
}
