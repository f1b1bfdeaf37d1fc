/*
 * Lists end-point flags; Out is 0 and each later member is one higher, so Slope is 10.
 */
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;

namespace EPCommon.Model
{
    public enum EndPointFlag
    {
        Out = 0,
        Error,
        Info,
        Start,
        DelayEnd,
        Normalize,
        Check,
        Capture,
        Stop,
        Failed,
        Slope,
    }
}
