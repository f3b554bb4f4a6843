// Stand-in for Xamarin.Essentials.Battery: the phone's battery, from the run's PHONE_BATTERY* and PHONE_ENERGY_SAVER settings.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    public enum BatteryState
    {
        Charging,
        Discharging,
        Full,
        NotCharging,
    }

    public enum EnergySaverStatus
    {
        On,
        Off,
    }

    public class EnergySaverStatusChangedEventArgs : EventArgs
    {
        public EnergySaverStatusChangedEventArgs(EnergySaverStatus status)
        {
            EnergySaverStatus = status;
        }

        public EnergySaverStatus EnergySaverStatus { get; }
    }

    public static class Battery
    {
        static EventHandler<EnergySaverStatusChangedEventArgs> changed;
        static Receiver receiver;

        /// <summary>
        /// A PHONE_BATTERY value that is missing or not a number reads as 1.0, and the value is not
        /// clamped, unlike Essentials, which stays between 0.0 and 1.0.
        /// </summary>
        public static double ChargeLevel =>
            double.TryParse(Environment.GetEnvironmentVariable("PHONE_BATTERY"), NumberStyles.Float, CultureInfo.InvariantCulture, out var nivel) ? nivel : 1.0;

        public static BatteryState State =>
            Enum.TryParse(Environment.GetEnvironmentVariable("PHONE_BATTERY_STATE"), true, out BatteryState estado) ? estado : BatteryState.Charging;

        public static EnergySaverStatus EnergySaverStatus =>
            string.Equals(Environment.GetEnvironmentVariable("PHONE_ENERGY_SAVER"), "on", StringComparison.OrdinalIgnoreCase) ? EnergySaverStatus.On : EnergySaverStatus.Off;

        /// <summary>Raised on the main thread when the system broadcasts a power-save mode change.</summary>
        public static event EventHandler<EnergySaverStatusChangedEventArgs> EnergySaverStatusChanged
        {
            add
            {
                changed += value;
                Receiver.Listen(ref receiver, "android.os.action.POWER_SAVE_MODE_CHANGED", () => changed?.Invoke(null, new EnergySaverStatusChangedEventArgs(EnergySaverStatus)));
            }
            remove => changed -= value;
        }
    }
}
