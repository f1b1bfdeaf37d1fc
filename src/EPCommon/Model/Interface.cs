/*
 * Declares two lifecycle contracts: IModel starts with a time, an untyped object and a double
 * array named waves, then checks raw items one at a time by ref, while IModelDevice starts from an
 * untyped model and adds pause and resume.
 */
using EPInterface.Data;

namespace EPCommon.Model
{
    public interface IModel
    {
        void Start(long time, object obj, double[] waves);
        void Stop();
        bool Monitor(ref RawDataItem item);
    }

    public interface IModelDevice
    {
        void Start(object model);
        bool Monitor(bool monitor);
        void Stop();
        void Pause();
        void Resume();
    }
}
