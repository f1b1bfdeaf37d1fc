/*
 * Declares a policy that evaluates a timed value with a notify callback, and a checker exposing
 * such a policy; both can be reset.
 */
namespace EPCommon.Model.Policy
{
    public interface IPolicy
    {
        bool Calc(double value, long time, OnNotify notify);
        void Reset();
    }

    public interface IChecker
    {
        IPolicy Policy
        {
            get;
        }

        bool Check(string name, double value, long time, long startTime, OnNotify notify);
        void Reset();
    }
}
