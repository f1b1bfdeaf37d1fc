/*
 * Holds the older endpoint settings: an EPDConfig has a parameter count and three column slots.
 * Each EPDColumn carries the settings for one parameter, including which AlgorithmType it uses.
 */
namespace EPInterface.Datas
{
    /// <summary>
    /// Members take implicit values 0 to 15 by position, so inserting or reordering members changes
    /// any stored numeric values.
    /// </summary>
    public enum AlgorithmType
    {
        ALG_NONE,
        ALG_RISE_VALUE,
        ALG_FALL_VALUE,
        ALG_FALL_PERCENT,
        ALG_RISE_PERCENT,
        ALG_MIN_FALL_PERCENT,
        ALG_MAX_FALL_PERCENT,
        ALG_MIN_RISE_PERCENT,
        ALG_MAX_RISE_PERCENT,
        ALG_RANGE_IN,
        ALG_GRADIENT,
        ALG_PEAK,
        ALG_VALLEY,
        ALG_RISE_FALL,
        ALG_FALL_RISE,
        SLOPE,
    }

    /// <summary>
    /// Legacy EPD configuration, one column per endpoint parameter
    /// </summary>
    public class EPDConfig
    {
        public int nParameterCount;
        /// <summary>
        /// The array always has three slots whatever nParameterCount says, and each slot is null
        /// until a column is assigned.
        /// </summary>
        public EPDColumn[] Columns = new EPDColumn[3];
    }

    public class EPDColumn
    {
        public bool bNormalization;
        public int nCCDExposureTime;
        public int nPreFilterTime;
        public int nPostFilterTime;
        public AlgorithmType algorithmType;
        public double nCriteria;
        public int nDelayTime;
        public int nValidationTime;
        public int nTimeWindow;
        public int nMinimalTime;
        public int nPostponeTime;
        public double nValidationValue;
        public ushort[] nWaveLength;
        public ushort[] nBinning;
        public string cFunc;
    }
}
