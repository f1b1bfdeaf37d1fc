/*
 * Converts between the legacy EPDConfig, with one column per endpoint parameter, and a
 * ScriptModelDefine. Config2Model takes the timing shared by all columns from the first column. It
 * turns each nonzero wavelength band into a region named after its column and band letter,
 * rewrites the column's letter formula onto those region names, and lets EPDConverter.ParseFormula
 * build the expression; that call may append helper formulas to the same list. Model2Config walks
 * back over the formulas that have an algorithm, expands Slope helper calls into nested SLOPE(...)
 * text with WriteSlope, and rebuilds bands and letters from the regions that text names.
 */
using EPCommon.Model;
using EPCommon.Model.Scripts;
using EPInterface.Datas;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EPCommon.Interface
{
    /// <summary>
    /// ConvertImp turns a legacy EPD configuration into a script model, one formula per column, and back
    /// </summary>
    public class ConvertImp
    {
        public ScriptModelDefine Config2Model(EPDConfig config)
        {
            var model = new ScriptModelDefine();
            // Delay, exposure and normalization are read from column 0 only; later columns' values
            // for them are not used.
            var first = config.Columns[0];
            model.Param.DelayTime = first.nDelayTime;
            model.Param.IntegrationTime = first.nCCDExposureTime;
            model.Param.NormalizeTime = first.bNormalization ? EpConst.NORMALIZATION_TIME : 0;

            var triggers = new List<string>();
            for (int i = 0; i < config.nParameterCount; i++)
            {
                var column = config.Columns[i];
                // Columns are named C1, C2, ... by position, and these names are joined into the
                // trigger sequence further down.
                string name = "C" + (i + 1);
                // The band index j sets the letter, so a skipped zero band leaves a gap:
                // wavelengths 500, 0 and 600 give C1_A and C1_C.
                for (int j = 0; j < column.nWaveLength.Length && j < EpConst.MAX_BAND_COUNT; j++)
                {
                    if (column.nWaveLength[j] == 0)
                        continue;
                    // The band is centred on its wavelength using integer halving: wavelength 400
                    // with binning 5 gives 398 to 403, and Model2Config's midpoint (398+403)/2 =
                    // 400 and width 5 restore the column.
                    model.Regions.Add(new Region
                    {
                        Name = name + "_" + (char)('A' + j),
                        WaveMin = (ushort)(column.nWaveLength[j] - column.nBinning[j] / 2),
                        WaveMax = (ushort)(column.nWaveLength[j] - column.nBinning[j] / 2 + column.nBinning[j]),
                        FilterTime = column.nPreFilterTime
                    });
                }

                // Only single capital letters standing alone are renamed, so SLOPE(A)/B becomes
                // SLOPE(C1_A)/C1_B while SLOPE stays as written.
                string func = Regex.Replace(column.cFunc, @"\b[A-Z]\b", m => name + "_" + m.Value);
                // ParseFormula receives model.Formulas before this column's formula is added, so
                // any helper it appends comes ahead of the main formula in the list.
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

            // L1 is an IF over every column's trigger joined with "and", and L2, the EQU after it,
            // sets EndPoint.
            model.Sequences.Add(new Sequence { Name = "L1", Type = SequenceType.IF, Content = string.Join(" and ", triggers) });
            model.Sequences.Add(new Sequence { Name = "L2", Type = SequenceType.EQU, Content = "EndPoint = true" });
            return model;
        }

        public EPDConfig Model2Config(ScriptModelDefine model)
        {
            var config = new EPDConfig();
            // Formulas with ALG_NONE are skipped, and the rest are taken in list order up to the
            // size of the new config's Columns array.
            var formulas = model.Formulas.Where(f => f.AlgorithmType != AlgorithmType.ALG_NONE).Take(config.Columns.Length).ToList();
            config.nParameterCount = formulas.Count;
            for (int i = 0; i < formulas.Count; i++)
            {
                var formula = formulas[i];
                // Names are collected from the expanded text, so regions used only inside helper
                // formulas are still found.
                string func = WriteSlope(model, formula.Expression);
                var names = new HashSet<string>(Regex.Matches(func, @"\w+").Select(m => m.Value));
                // Bands keep the order of model.Regions, and that order assigns the letters A, B,
                // ... below.
                var bands = model.Regions.Where(r => names.Contains(r.Name)).ToList();
                config.Columns[i] = new EPDColumn
                {
                    bNormalization = model.Param.NormalizeTime > 0,
                    nCCDExposureTime = model.Param.IntegrationTime,
                    nPreFilterTime = bands.Count > 0 ? (int)bands[0].FilterTime : 0,
                    nPostFilterTime = (int)formula.Endpoint.FilterTime,
                    algorithmType = formula.AlgorithmType,
                    nCriteria = formula.Endpoint.Threshold,
                    nDelayTime = model.Param.DelayTime,
                    nValidationTime = (int)formula.Endpoint.ValidationTime,
                    nTimeWindow = (int)formula.Endpoint.TimeWindow,
                    nMinimalTime = (int)formula.Endpoint.MinimalTime,
                    nPostponeTime = (int)formula.Endpoint.PostponeTime,
                    nValidationValue = formula.Endpoint.ValidationValue,
                    nWaveLength = bands.Select(r => (ushort)((r.WaveMin + r.WaveMax) / 2)).ToArray(),
                    nBinning = bands.Select(r => (ushort)(r.WaveMax - r.WaveMin)).ToArray(),
                    cFunc = Regex.Replace(func, @"\w+", m =>
                    {
                        int j = bands.FindIndex(r => r.Name == m.Value);
                        // Tokens that are not a band name, such as SLOPE or numbers, are left
                        // unchanged.
                        return j < 0 ? m.Value : ((char)('A' + j)).ToString();
                    })
                };
            }
            return config;
        }

        private string WriteSlope(ScriptModelDefine model, string expression)
        {
            // Each Slope("name", digits) call becomes SLOPE(...) around the named formula's
            // expression, itself expanded the same way, or around the bare name when no formula
            // has it; the digits are dropped. For example, Slope("C1_S1", 2500) with C1_S1 =
            // C1_A/C1_B becomes SLOPE(C1_A/C1_B).
            return Regex.Replace(expression, @"Slope\(""(\w+)"",\s*\d+\)", m =>
            {
                var helper = model.Formulas.FirstOrDefault(f => f.Name == m.Groups[1].Value);
                return "SLOPE(" + (helper == null ? m.Groups[1].Value : WriteSlope(model, helper.Expression)) + ")";
            });
        }
    }
}
