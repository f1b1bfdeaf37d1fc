using EPCommon.Model;
using EPCommon.Model.Scripts;
using EPInterface.Datas;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace EPCommon.Interface
{
    /// <summary>
    /// ConvertImp turns a legacy EPD configuration into a script model, one formula per column
    /// </summary>
    public class ConvertImp
    {
        public ScriptModelDefine Config2Model(EPDConfig config)
        {
            var model = new ScriptModelDefine();
            var first = config.Columns[0];
            model.Param.DelayTime = first.nDelayTime;
            model.Param.IntegrationTime = first.nCCDExposureTime;
            model.Param.NormalizeTime = first.bNormalization ? EpConst.NORMALIZATION_TIME : 0;

            var triggers = new List<string>();
            for (int i = 0; i < config.nParameterCount; i++)
            {
                var column = config.Columns[i];
                string name = "C" + (i + 1);
                for (int j = 0; j < column.nWaveLength.Length && j < EpConst.MAX_BAND_COUNT; j++)
                {
                    if (column.nWaveLength[j] == 0)
                        continue;
                    model.Regions.Add(new Region
                    {
                        Name = name + "_" + (char)('A' + j),
                        WaveMin = (ushort)(column.nWaveLength[j] - column.nBinning[j] / 2),
                        WaveMax = (ushort)(column.nWaveLength[j] + column.nBinning[j] / 2),
                        FilterTime = column.nPreFilterTime
                    });
                }

                string func = Regex.Replace(column.cFunc, @"\b[A-Z]\b", m => name + "_" + m.Value);
                string expression = EPDConverter.ParseFormula(func, column.nTimeWindow, name, model.Formulas);
                model.Formulas.Add(new Formula
                {
                    Name = name,
                    Expression = expression,
                    AlgorithmType = column.algorithmType,
                    Endpoint = new EndpointItem
                    {
                        Threshold = column.nCriteria,
                        FilterTime = column.nPostFilterTime,
                        ValidationTime = column.nValidationTime,
                        ValidationValue = column.nValidationValue,
                        PostponeTime = column.nPostponeTime,
                        TimeWindow = column.nTimeWindow,
                        MinimalTime = column.nMinimalTime
                    }
                });
                triggers.Add(name + ".Trigger");
            }

            model.Sequences.Add(new Sequence { Name = "L1", Type = SequenceType.IF, Content = string.Join(" and ", triggers) });
            model.Sequences.Add(new Sequence { Name = "L2", Type = SequenceType.EQU, Content = "EndPoint = true" });
            return model;
        }
    }
}
