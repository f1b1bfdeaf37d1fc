/*
 * Shared static limits for band count, raw data length, band range, zero bands, normalization
 * time, interval and formula length.
 */
namespace EPCommon
{
    public class EpConst
    {
        public static int MAX_BAND_COUNT = 8;
        public static int MAX_RAW_DATA_LENGTH = 1024;
        public static int MAX_BAND_RANGE_NM = 20;
        public static int MAX_ZERO_BAND_COUNT = 3;
        public static int NORMALIZATION_TIME = 1000;
        public static int MAX_INTERVAL = 200;
        public static int MAX_FORMULA_LEN = 256;
    }
}
