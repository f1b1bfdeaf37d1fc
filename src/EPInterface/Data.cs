namespace EPInterface.Data
{
    /// <summary>
    /// One spectrum of a channel with the region and formula values computed from it
    /// </summary>
    public struct RawDataItem
    {
        public long Ticket;
        public int Counter;
        public ushort[] RawData;
        public int RegionNum;
        public double[] RegionData;
        public int TrendNum;
        public double[] TrendData;
    }

    /// <summary>
    /// Spectrometer of a channel, Wave holds the wavelength of each pixel
    /// </summary>
    public struct HardwareInfo
    {
        public int Ver;
        public int Pixes;
        public double FirstCoefficient;
        public double SecondCoefficient;
        public double ThirdCoefficient;
        public double Intercept;
        public int IntegrationTime;
        public int SamplingTime;
        public char[] Serial;
        public double[] Wave;
    }

    public struct FileHeader
    {
    }
}
