using Aitex.Core.RT.Log;
using Aitex.Core.Util;
using EPCommon.File;
using EPCommon.SystemData;
using EPInterface.Data;

namespace EPCommon.Model.Policy
{
    public interface ITimer
    {
        long Time { get; set; }
    }
}
