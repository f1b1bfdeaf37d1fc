/*
 * Converts between an EPDConfig and a ScriptModelDefine, and rewrites SLOPE calls in formula text.
 * Both conversions hand off to the one shared ConvertImp instance from Singleton, so they share
 * whatever state it holds. ParseFormula is a self-contained recursive rewriter. Test builds a
 * one-column sample config and runs it through Config2Model.
 */
using Torrozo.Core.Util;
using EPCommon.Model;
using EPCommon.Model.Scripts;
using EPInterface.Datas;
using System;
using System.Collections.Generic;

namespace EPCommon.Interface
{
    public class EPDConverter
    {
        public static ScriptModelDefine Config2Model(EPDConfig config)
        {
            return Singleton<ConvertImp>.Instance.Config2Model(config);
        }

        /// <summary>
        /// Rewrites each SLOPE(x), innermost first, as Slope("helper", time) and adds a helper formula holding x
        /// </summary>
        public static string ParseFormula(string func, int time, string name, ICollection<Formula> formulas)
        {
            // The rightmost SLOPE( can hold no other SLOPE( after it, so nested calls are
            // rewritten innermost first. The replacement is spelled Slope, which this
            // case-sensitive ordinal search never matches again.
            int start = func.LastIndexOf("SLOPE(", StringComparison.Ordinal);
            if (start < 0)
                return func;
            // end starts just past the opening bracket and stops one past its matching close
            // bracket. If the brackets never balance, the string is returned as it stands, with
            // any rewrites already made.
            int end = start + 6;
            int depth = 1;
            for (; depth > 0 && end < func.Length; end++)
                depth += func[end] == '(' ? 1 : func[end] == ')' ? -1 : 0;
            if (depth > 0)
                return func;
            // Helper names count on from the collection's size. For name N with an empty list,
            // 3*SLOPE(SLOPE(A/B)^4 + SLOPE(C)) + 2 adds three helpers: first N_S0 = C, then N_S1 =
            // A/B, then N_S2 = Slope("N_S1", time)^4 + Slope("N_S0", time). The result is
            // 3*Slope("N_S2", time) + 2.
            string helper = name + "_S" + formulas.Count;
            formulas.Add(new Formula { Name = helper, Expression = func.Substring(start + 6, end - start - 7) });
            return ParseFormula(func.Substring(0, start) + $"Slope(\"{helper}\", {time})" + func.Substring(end), time, name, formulas);
        }

        public static string ParseColum(string logic)
        {
            return "";
        }

        public static EPDConfig Model2Config(ScriptModelDefine model)
        {
            return Singleton<ConvertImp>.Instance.Model2Config(model);
        }

        public static ScriptModelDefine Test()
        {
            // Fills the first column with a SLOPE algorithm and the nested formula above, then
            // converts it.
            EPDConfig config = new EPDConfig();
            config.nParameterCount = 1;
            {
                int i = 0;
                config.Columns[i] = new EPDColumn();
                config.Columns[i].bNormalization = true;
                config.Columns[i].nCCDExposureTime = 100;
                config.Columns[i].nPreFilterTime = 2000;
                config.Columns[i].nPostFilterTime = 3000;
                config.Columns[i].algorithmType = AlgorithmType.SLOPE;
                config.Columns[i].nCriteria = 0.3;
                config.Columns[i].nDelayTime = 5000;
                config.Columns[i].nValidationTime = 2000;
                config.Columns[i].nTimeWindow = 2500;
                config.Columns[i].nMinimalTime = 500;
                config.Columns[i].nPostponeTime = 4000;
                config.Columns[i].nValidationValue = 25;
                config.Columns[i].nWaveLength = new ushort[] { 298, 398, 498, 598 };
                config.Columns[i].nBinning = new ushort[] { 4, 6, 8, 10 };
                config.Columns[i].cFunc = "3*SLOPE(SLOPE(A/B)^4 + SLOPE(C)) + 2";
            }

            return Config2Model(config);
        }
    }
}
