using EPCommon.Model.Scripts;
using EPInterface.Datas;

namespace EPCommon.Interface
{
    public class ConvertImp
    {
        public ScriptModelDefine Config2Model(EPDConfig config)
        {
            return new ScriptModelDefine();
        }
    }
}
