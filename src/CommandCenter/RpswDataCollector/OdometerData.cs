/*
 * Holds the identity and display text of one odometer: a device id and an odometer id, plus labels
 * for the device, the odometer and its units. Each property only reads or writes its field, with
 * no validation.
 */
namespace Fenvivia.Retail.CommandCenter.RpswDataCollector
{
    class OdometerData
    {
        private uint deviceId;
        private uint odometerId;
        /// <summary>
        /// Unset labels stay null and unset ids stay 0, because nothing here assigns defaults.
        /// </summary>
        private string deviceLabel;
        private string odometerLabel;
        private string odometerUnitsLabel;

        public uint DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }

        public uint OdometerId
        {
            get { return odometerId; }
            set { odometerId = value; }
        }

        public string DeviceLabel
        {
            get { return deviceLabel; }
            set { deviceLabel = value; }
        }

        public string OdometerLabel
        {
            get { return odometerLabel; }
            set { odometerLabel = value; }
        }

        public string OdometerUnitsLabel
        {
            get { return odometerUnitsLabel; }
            set { odometerUnitsLabel = value; }
        }
    }
}
