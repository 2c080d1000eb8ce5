/*
 * Holds the names of three energy channels read from a profile. Inherit copies the parent's name
 * into each field that is still empty, so a child replaces only the names it sets itself.
 */
namespace nWebBox.DeviceProfiles
{
    public class VirtualChannels
    {
        public string EnergyToday
        {
            get { return _energyToday; }
            set { _energyToday = value; }
        }

        public string EnergyTotal
        {
            get { return _energyTotal; }
            set { _energyTotal = value; }
        }

        public string EnergyOutput
        {
            get { return _energyOutput; }
            set { _energyOutput = value; }
        }

        /// <summary>
        /// A field set to null keeps null, because only string.Empty is replaced.
        /// </summary>
        public void Inherit(VirtualChannels parent)
        {
            StringUtil.Inherit(ref _energyToday, parent._energyToday);
            StringUtil.Inherit(ref _energyTotal, parent._energyTotal);
            StringUtil.Inherit(ref _energyOutput, parent._energyOutput);
        }

        private string _energyToday = string.Empty;
        private string _energyTotal = string.Empty;
        private string _energyOutput = string.Empty;
    }
}
