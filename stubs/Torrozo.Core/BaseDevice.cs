// Replacement for the maker's Torrozo.Core device base: holds the module a device belongs to.
namespace Torrozo.Core.RT.Device
{
    public class BaseDevice
    {
        public string Module { get; set; }

        public BaseDevice(string module, string name, string display, string id)
        {
            Module = module;
        }
    }
}
