/*
 * Declares ITimer, which exposes a readable and writable long Time.
 */
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using EPCommon.File;
using EPInterface.Data;

namespace EPCommon.Model.Policy
{
    public interface ITimer
    {
        long Time { get; set; }
    }
}
