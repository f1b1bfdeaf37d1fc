// Replacement for the maker's Torrozo.Core rising-edge trigger: Q holds true after CLK went from false to true.
namespace Torrozo.Core.Util
{
    public class R_TRIG
    {
        public bool Q { get; private set; }

        public bool M { get; private set; }

        public bool CLK
        {
            get { return M; }
            set
            {
                Q = value && !M;
                M = value;
            }
        }

        public bool RST
        {
            set
            {
                if (value)
                {
                    Q = false;
                    M = false;
                }
            }
        }
    }
}
