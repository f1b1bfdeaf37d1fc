/*
 * Runs a user-defined endpoint model inside an NLua interpreter. InitScripts builds a fresh Lua
 * state from a ScriptModelDefine: it keeps referenced formulas as trend items, turns valid regions
 * into region items, and folds the IF/ELIF/ELSE/EQU sequence entries into Lua command strings. It
 * then registers Slope, Avg and Avg2 from a FunctionHelper that knows every item by name. Start
 * must precede Monitor; it rebuilds everything, records the start ticket and seeds Lua globals.
 * Monitor is then called once per raw sample. It fills the sample's region and trend data, gates
 * on the delay and normalize periods, runs trend checks and executes the commands until a script
 * sets EndPoint true.
 */
using Torrozo.Core.RT.Log;
using Torrozo.Core.Util;
using EPInterface;
using EPInterface.Data;
using NLua;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EPCommon.Model.Scripts
{
    /// <summary>
    /// Each run follows the same order: construct once, call Start to rebuild through InitScripts,
    /// then call Monitor once per incoming sample. Dispose releases the current Lua state.
    /// </summary>
    public class ScriptModel : WorkerImp, IModel, IDisposable
    {
        /// <summary>
        /// This state is replaced on every InitScripts call, so scripts, globals and registered
        /// functions never carry over between runs.
        /// </summary>
        private Lua lua;
        private ScriptModelDefine model;
        /// <summary>
        /// Holds the Lua chunks that Monitor executes in list order after the normalize gate. Both
        /// plain EQU lines and flushed IF blocks end up here.
        /// </summary>
        private List<string> ListSequenceCmd = new List<string>();
        private List<RegionDataItem> ListRegions = new List<RegionDataItem>();
        private List<TrendDataItem> ListTrends = new List<TrendDataItem>();
        /// <summary>
        /// Registered in Lua as Slope, Avg and Avg2, and given every kept trend and valid region
        /// under its name.
        /// </summary>
        private FunctionHelper functor = new FunctionHelper();
        /// <summary>
        /// Holds the ticket passed to Start. Monitor computes every elapsed time as item.Ticket
        /// minus this value.
        /// </summary>
        private long StartTicket = 0;
        private int TickCount = 0;
        /// <summary>
        /// Edge triggers for the end of the delay and the end of the normalize period. Each one
        /// announces its phase once per run, and Start rearms both.
        /// </summary>
        private R_TRIG _trigDelay = new R_TRIG();
        private R_TRIG _trigNormalize = new R_TRIG();
        /// <summary>
        /// Lua reserved words plus Lua type names. A formula, variant or region whose name is in
        /// this list is reported as an error.
        /// </summary>
        private readonly List<string> KeyWords = new List<string>()
        {
            "and", "break", "do", "else", "elseif", "end", "false", "for", "function",
            "if", "in", "local", "nil", "not", "or", "repeat", "return", "then", "true", "until", "while",
            "boolean", "number", "string", "function", "userdata", "thread", "table"
        };

        /// <summary>
        /// A failure while creating the Lua state is reported and logged, not thrown. InitScripts
        /// creates a new state anyway.
        /// </summary>
        public ScriptModel(int id, EventHandler request)
            : base(id)
        {
            try
            {
                lua = new Lua();
                _handler = request;
            }
            catch (Exception ex)
            {
                Notify(new InfoEventArgs { Type = EndPointFlag.Error, Info = ex.Message });
                LOG.Error(ex.Message);
            }
        }
        /// <summary>
        /// First index of ListSequenceCmd that Monitor runs. Start sets it to 0, so each run
        /// executes every command.
        /// </summary>
        private int IR = 0;

        ~ScriptModel()
        {
            Dispose(false);
        }
        /// <summary>
        /// The finalizer and Dispose both release the Lua state through this method.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (lua != null)
                lua.Dispose();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only ASCII letters, digits and underscore count, so any other character, including a
        /// non-ASCII letter, acts as a separator.
        /// </summary>
        private bool IsVariableNameChar(char c)
        {
            if (c >= '0' && c <= '9')
            {
                return true;
            }
            if (c >= 'A' && c <= 'Z')
            {
                return true;
            }
            if (c == '_')
            {
                return true;
            }
            if (c >= 'a' && c <= 'z')
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// attention state for like "term1 term2", term2 must not only includ in term1 at other places
        /// </summary>
        /// <param name="wholeStr"></param>
        /// <param name="subStr"></param>
        /// <returns></returns>
        public bool FindOneWord(string wholeStr, string subStr)
        {
            try
            {
                // Only the first ordinal occurrence is tested, and it counts as a word when
                // neither neighbouring character is a name character. "EP1" in "EP1.Trigger"
                // matches because '.' follows it. "R1" in "R10 + R1" fails because the first hit
                // is followed by '0', even though a standalone R1 comes later.
                int nIndex = wholeStr.IndexOf(subStr, StringComparison.Ordinal);
                if (nIndex < 0)
                {
                    return false;
                }
                if (nIndex > 0)
                {
                    string strBefore = wholeStr.Substring(0, nIndex);
                    if (IsVariableNameChar(strBefore[strBefore.Length - 1]))
                    {
                        return false;
                    }
                }
                nIndex += subStr.Length;
                if (nIndex < wholeStr.Length)
                {
                    string strBefore = wholeStr.Substring(nIndex, wholeStr.Length - nIndex);
                    if (IsVariableNameChar(strBefore[0]))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Null arguments or any other error are logged and treated as not found.
                LOG.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// True when the Expression of any non-null formula mentions name as a whole word, as
        /// FindOneWord decides.
        /// </summary>
        private bool isRef(List<Formula> equ, string name)
        {
            try
            {
                foreach (Formula formula in equ)
                {
                    if (formula == null)
                    {
                        continue;
                    }
                    if (FindOneWord(formula.Expression, name))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LOG.Error(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Same whole-word test, applied to the Content of each non-null sequence.
        /// </summary>
        private bool isRef(List<Sequence> seq, string name)
        {
            try
            {
                foreach (Sequence sequence in seq)
                {
                    if (sequence == null)
                    {
                        continue;
                    }
                    if (FindOneWord(sequence.Content, name))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                LOG.Error(ex.Message);
                return false;
            }

        }
        /// <summary>
        /// Filter formula, which not referenced in equations and sequences
        /// </summary>
        /// <param name="equs">Sequence to be filter</param>
        /// <returns>Sequence after filter</returns>
        private List<string> FilterEquation(IEnumerable<Formula> equs, IEnumerable<Sequence> seqs)
        {
            try
            {
                List<string> names = new List<string>();
                List<Sequence> listSeqs = seqs.ToList();
                List<Formula> listEques = equs.ToList();
                List<Formula> listRef = new List<Formula>();
                // Walks the list backwards so that RemoveAt(i) never shifts an entry not yet
                // visited. Only formulas whose AlgorithmType equals "ALG_NONE" can be dropped; the
                // others are always kept.
                for (int i = listEques.Count - 1; i >= 0; i--)
                {
                    if (listEques[i] == null)
                    {
                        continue;
                    }
                    string name = listEques[i].Name;
                    if (listEques[i].AlgorithmType.Equals("ALG_NONE"))
                    {
                        // A formula mentioned by a sequence is kept and recorded in listRef. Only
                        // formulas in listRef are searched when deciding whether earlier formulas
                        // are used.
                        if (isRef(listSeqs, name))
                        {
                            listRef.Add(listEques[i]);
                            continue;
                        }
                        // Otherwise the formula survives only if a sequence-referenced formula
                        // later in the list uses it. For [A, B = A*2] with a sequence using B,
                        // both are kept, because B is visited first. For [B = A*2, A], A is
                        // visited while listRef is still empty and is removed. A formula kept only
                        // by this test is not added to listRef, so its own inputs must be
                        // referenced directly.
                        if (!isRef(listRef, name))
                        {
                            listEques.RemoveAt(i);
                        }
                    }
                }
                foreach (var item in listEques)
                {
                    if (item != null)
                        names.Add(item.Name);
                }
                return names;
            }
            catch (Exception ex)
            {
                LOG.Error(ex.Message);
                // On error, the null result makes the IndexOf call in InitScripts throw, which
                // sends InitScripts into its catch block and a false return.
                return null;
            }
        }

        /// <summary>
        /// obj must be a ScriptModelDefine, or the cast throws and the method returns false after
        /// notifying. The waves array is handed to every region item.
        /// </summary>
        public bool InitScripts(object obj, double[] waves)
        {
            // Tears down the previous run's state first, so calling Start twice does not duplicate
            // trends, regions or commands.
            if (lua != null)
            {
                lua.Dispose();
                ListRegions.Clear();
                ListTrends.Clear();
                ListSequenceCmd.Clear();
                functor.Reset();
            }
            lua = new Lua();
            try
            {
                model = (ScriptModelDefine)obj;
                List<string> listName = FilterEquation(model.Formulas, model.Sequences);
                foreach (var item in model.Formulas)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    // An invalid formula name is only reported; the formula is still built if the
                    // filter kept it.
                    if (string.IsNullOrWhiteSpace(item.Name) || KeyWords.Contains(item.Name))
                    {
                        Notify(new InfoEventArgs { Type = EndPointFlag.Out, Info = "Error: Name of Equation \"" + item.Name + "\" invalid!" });
                    }
                    if (listName.IndexOf(item.Name) < 0)
                    {
                        continue;
                    }
                    // One trend item is created per kept formula and registered under its name, so
                    // the Lua helpers can refer to it.
                    TrendDataItem data = new TrendDataItem(item.Name, item.Expression, item.Endpoint, item.AlgorithmType.ToString(), Notify);
                    ListTrends.Add(data);
                    functor.Add(item.Name, data);
                }
                // si points at the innermost IF block still being filled. IF, ELIF and ELSE move
                // it down or back up, and EQU fills a body or an else-body.
                ScriptIf si = null;
                foreach (var item in model.Sequences)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    switch (item.Type)
                    {
                        case SequenceType.IF:
                            // An IF outside any block opens a new top-level block.
                            if (si == null)
                            {
                                si = new ScriptIf(item.Content, null);
                            }
                            else
                            {
                                // An IF right after another IF with no body yet nests as that
                                // block's body and becomes current. Otherwise the pending block is
                                // flushed as one command and a new block is opened.
                                if (si.Content == null && si.ContentIf == null)
                                {
                                    si.ContentIf = new ScriptIf(item.Content, si);
                                    si = si.ContentIf;
                                }
                                else
                                {
                                    ListSequenceCmd.Add(si.Container.Parse());
                                    si = new ScriptIf(item.Content, null);
                                }
                            }
                            break;
                        case SequenceType.ELSE:
                            if (si != null)
                            {
                                // ELSE needs the current block to have a body already; otherwise
                                // the whole load fails.
                                if (si.Content == null && si.ContentIf == null)
                                {
                                    Notify(new InfoEventArgs { Type = EndPointFlag.Out, Info = "Error: ELSE-Statement \"" + item.Content + "\" invalid!" });
                                    return false;
                                }
                                si.ElseContent = item.Content;
                                // After ELSE the block is complete, so the current pointer moves
                                // back to the enclosing block.
                                si = si.Container;
                            }
                            break;
                        case SequenceType.ELIF:

                            if (si != null)
                            {
                                // ELIF has the same body requirement as ELSE.
                                if (si.Content == null && si.ContentIf == null)
                                {
                                    Notify(new InfoEventArgs { Type = EndPointFlag.Out, Info = "Error: ELIF-Statement \"" + item.Content + "\" invalid!" });
                                    return false;
                                }
                                // ELIF nests as the else branch of the current block and becomes
                                // current. A block that already has an else branch rejects it and
                                // the load fails.
                                if (si.ElseCondition == null && si.ElseContentIf == null)
                                {
                                    si.ElseContentIf = new ScriptIf(item.Content, si);
                                    si = si.ElseContentIf;
                                }
                                else
                                {
                                    Notify(new InfoEventArgs { Type = EndPointFlag.Out, Info = "Error: ELIF-Statement \"" + item.Content + "\" invalid!" });
                                    return false;
                                }
                            }
                            break;

                        case SequenceType.EQU:
                            // add equtions
                            if (si != null)
                            {
                                // EQU fills the first free slot: the body first, then the
                                // else-body when an else condition exists. With both slots taken,
                                // the block is flushed and the EQU becomes a separate command.
                                // Template example: IF "EP1.Trigger" followed by EQU "EndPoint =
                                // true" puts the EQU in the body, and the block is flushed after
                                // the loop.
                                if (si.Content == null && si.ContentIf == null)
                                {
                                    si.Content = item.Content;
                                }
                                else if (si.ElseContent == null && si.ElseContentIf == null && !string.IsNullOrEmpty(si.ElseCondition))
                                {
                                    // adding else sequence
                                    si.ElseContent = item.Content;
                                }
                                else
                                {
                                    ListSequenceCmd.Add(si.Container.Parse());
                                    si = null;
                                    ListSequenceCmd.Add(item.Content);
                                }
                            }
                            else
                                ListSequenceCmd.Add(item.Content);
                            break;
                    }
                }
                // Flushes a block that is still open when the sequence list ends.
                if (null != si)
                    ListSequenceCmd.Add(si.Container.Parse());
                // Variant names are only checked here; their initial values are assigned in Start.
                foreach (var item in model.Variants)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    if (string.IsNullOrWhiteSpace(item.Name) || KeyWords.Contains(item.Name))
                    {
                        Notify(new InfoEventArgs { Type = EndPointFlag.Out, Info = "Error: Name of Variable \"" + item.Name + "\" invalid!" });
                    }
                }
                foreach (Region item in model.Regions)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    // Unlike formulas, a region with an invalid name is skipped entirely.
                    if (string.IsNullOrWhiteSpace(item.Name) || KeyWords.Contains(item.Name))
                    {
                        Notify(new InfoEventArgs { Type = EndPointFlag.Out, Info = "Error: Name of Region \"" + item.Name + "\" invalid!" });
                    }
                    else
                    {
                        RegionDataItem data = new RegionDataItem(item.Name, item.WaveMin, item.WaveMax, item.FilterTime, waves, Notify);
                        ListRegions.Add(data);
                        functor.Add(item.Name, data);
                    }
                }
                // Registered after all items have been added to functor. These three are the host
                // functions the scripts can call.
                lua.RegisterFunction("Slope", functor, functor.GetType().GetMethod("Slope"));
                lua.RegisterFunction("Avg", functor, functor.GetType().GetMethod("Avg"));
                lua.RegisterFunction("Avg2", functor, functor.GetType().GetMethod("Avg2"));
                return true;
            }
            catch (Exception ex)
            {
                LOG.Error(ex.Message);
                Notify(new InfoEventArgs { Type = EndPointFlag.Out, Info = "Error: " + ex.Message });
                Notify(new InfoEventArgs { Type = EndPointFlag.Error, Info = ex.Message });
            }
            return false;
        }

        /// <summary>
        /// Must run before Monitor. Tickets are milliseconds on the DateTime scale: ticket 1000
        /// becomes 10,000,000 ticks and formats as 0001-01-01 00:00:01.000.
        /// </summary>
        public void Start(long ticket, object obj, double[] waves)
        {
            StartTicket = ticket;
            string varName = "Start";
            try
            {
                if (!InitScripts(obj, waves))
                {
                    Notify(new InfoEventArgs { Type = EndPointFlag.Error, Info = "Error: Not Ready!" });
                    return;
                }
                // RST together with CLK false rearms the triggers, so DelayEnd and Normalize are
                // announced again in this run.
                _trigDelay.RST = true;
                _trigDelay.CLK = false;
                _trigNormalize.RST = true;
                _trigNormalize.CLK = false;
                lua["LastEpdTime"] = ticket;
                lua["sysTime"] = new DateTime(ticket * TimeSpan.TicksPerMillisecond).ToString("yyyy-MM-dd HH:mm:ss.fff");
                lua["sysTicket"] = 0;
                // Scripts signal the end point by setting this global to true, and Monitor reads
                // it after every command pass.
                lua["EndPoint"] = false;
                foreach (var variant in model.Variants)
                {
                    if (variant != null)
                    {
                        // InitValue is Lua source, so the executed line is Name = InitValue; a
                        // value of 0.5 runs "Name = 0.5".
                        if (!string.IsNullOrWhiteSpace(variant.InitValue))
                            lua.DoString(variant.Name + " = " + variant.InitValue, "chunk");
                    }
                }
                foreach (var item in ListTrends)
                {
                    // Each trend gets an empty Lua table, so its formula and Monitor can use
                    // Name.Value and Name.Trigger.
                    lua.DoString(item.Name + " = {}", "chunk");
                }
                IR = 0;
                foreach (var item in ListRegions)
                {
                    if (null != item)
                        item.Reset();
                }
                foreach (var item in ListTrends)
                {
                    if (null != item)
                        item.Reset();
                }
                // The start time is formatted from the ticket the same way as sysTime above.
                string sTime = new DateTime(ticket * TimeSpan.TicksPerMillisecond).ToString("yyyy-MM-dd HH:mm:ss.fff");
                Notify(new InfoEventArgs { Type = EndPointFlag.Info, Info = string.Format("Start at {0}. Wait {1} ms", sTime, model.Param.DelayTime) });
            }
            catch (Exception ex)
            {
                LOG.Error(ex.Message);
                Notify(new InfoEventArgs { Type = EndPointFlag.Info, Info = "Error " + varName + " See more in ErrorPanel", Ticket = ticket });
                Notify(new InfoEventArgs { Type = EndPointFlag.Error, Info = ex.Message, Ticket = ticket });
            }
        }

        public void Stop()
        {
            Notify(new InfoEventArgs { Type = EndPointFlag.Info, Info = "Stop" });
        }

        /// <summary>
        /// Processes one sample, and every return is false; a captured end point is reported
        /// through a Capture notification instead. Regions and trends are computed and written into
        /// item on every sample, including during the delay. Checks and sequence commands run only
        /// after DelayTime plus NormalizeTime.
        /// </summary>
        public bool Monitor(ref RawDataItem item)
        {
            string varName = string.Empty;
            try
            {
                // With StartTicket 10000 and item.Ticket 12500, the elapsed time is 2500 ms.
                long elapsedTicket = item.Ticket - StartTicket;
                int n = 0;
                foreach (var regionItem in ListRegions)
                {
                    if (null != regionItem)
                    {
                        var val = regionItem.Calc(item.RawData, elapsedTicket);
                        // item.RegionData needs at least as many slots as there are non-null
                        // regions, and n counts only the slots written.
                        item.RegionData[n++] = val;
                        lua[regionItem.Name] = val;

                    }
                }
                item.RegionNum = n;
                n = 0;
                foreach (var trendItem in ListTrends)
                {
                    if (null != trendItem)
                    {
                        varName = trendItem.Name;
                        // Runs the formula chunk, then reads Name.Value back. The cast requires a
                        // double there, so a chunk that leaves it nil or of another type throws,
                        // and the error message names the trend.
                        lua.DoString(trendItem.Formula, "chunk");
                        var val = (double)lua[trendItem.Name + ".Value"];
                        item.TrendData[n++] = trendItem.Calc(trendItem.Name, val, elapsedTicket, model.Param.DelayTime, model.Param.NormalizeTime);
                        // Writes the trend's Trigger back into Lua so later formulas and the
                        // sequence commands can read it.
                        lua[trendItem.Name + ".Trigger"] = trendItem.Trigger;
                    }
                }
                item.TrendNum = n;
                // The comparison is strict: with DelayTime 2000, elapsed 2000 is still inside the
                // delay and 2001 passes.
                _trigDelay.CLK = elapsedTicket > model.Param.DelayTime;
                if (!_trigDelay.CLK)
                    return false;
                // Q is read true on the first sample past the delay, so DelayEnd is sent once per
                // run.
                if (_trigDelay.Q)
                {
                    string sTime = new DateTime(item.Ticket * TimeSpan.TicksPerMillisecond).ToString("yyyy-MM-dd HH:mm:ss.fff");
                    Notify(new InfoEventArgs { Type = EndPointFlag.DelayEnd, Info = string.Format("Delay {0} ms passed at {1}", model.Param.DelayTime, sTime) });
                }
                // sysTime becomes the raw ticket number here, replacing the formatted string set
                // in Start.
                lua["sysTime"] = item.Ticket;
                lua["sysTick"] = TickCount++;
                // With DelayTime 2000 and NormalizeTime 500, checks begin once elapsed exceeds
                // 2500 ms.
                _trigNormalize.CLK = elapsedTicket > model.Param.DelayTime + model.Param.NormalizeTime;
                if (!_trigNormalize.CLK)
                    return false;
                if (_trigNormalize.Q)
                {
                    // With NormalizeTime 0, the normalize edge arrives on the same sample as the
                    // delay edge and no Normalize message is sent.
                    if (model.Param.NormalizeTime > 0)
                    {
                        string sTime = new DateTime(item.Ticket * TimeSpan.TicksPerMillisecond).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        Notify(new InfoEventArgs { Type = EndPointFlag.Normalize, Info = string.Format("Normalize completed at {0}.Elapsed {1} ms", sTime, elapsedTicket) });
                    }
                }
                foreach (var trendItem in ListTrends)
                {
                    if (null != trendItem)
                    {
                        // The check offset is the end of the normalize period, so the policies
                        // measure their time from there.
                        trendItem.Check(trendItem.Name, elapsedTicket, model.Param.DelayTime + model.Param.NormalizeTime);
                        lua[trendItem.Name + ".Trigger"] = trendItem.Trigger;
                    }
                }
                // Once a script has set EndPoint, later samples skip the commands and send no
                // further Capture.
                if (!(bool)lua["EndPoint"])
                {
                    for (var i = IR; i < ListSequenceCmd.Count; i++)
                    {
                        // varName tracks the running command so that an error message can name it.
                        varName = ListSequenceCmd[i];
                        lua.DoString(ListSequenceCmd[i], "chunk");
                    }
                    varName = string.Empty;
                    if ((bool)lua["EndPoint"])
                    {
                        string sTime = new DateTime(item.Ticket * TimeSpan.TicksPerMillisecond).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        // Sent on the sample in which a command first sets EndPoint true, with
                        // EnableEPDEventTriggerControl carried as Arg.
                        Notify(new InfoEventArgs { Type = EndPointFlag.Capture, Name = "", Info = string.Format("Capture EndPoint at {0}, Elapsed {1} ms",sTime, elapsedTicket), Ticket = item.Ticket, Arg=model.Param.EnableEPDEventTriggerControl });
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.Error(ex.Message);
                Notify(new InfoEventArgs { Type = EndPointFlag.Info, Info = "Error " + varName + " See more in ErrorPanel" });
                Notify(new InfoEventArgs { Type = EndPointFlag.Error, Info = ex.Message, Ticket = item.Ticket });
                return false;
            }
            return false;
        }
    }
}
