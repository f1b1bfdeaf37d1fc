/*
 * Registry of named DataItem histories that script functions query by name. Add keeps the first
 * item registered under a name and ignores later ones. Each query returns 0 when the name is
 * unknown, and Reset clears every item's history before emptying the registry.
 */
using EPCommon.Model;
using System.Collections.Generic;

namespace EPCommon.Model.Scripts
{
    public class FunctionHelper
    {
        /// <summary>
        /// 局部缓存
        /// </summary>
        public Dictionary<string, DataItem> Items = new Dictionary<string, DataItem>();

        public FunctionHelper()
        {
            Items.Clear();
        }

        /// <summary>
        /// 复位缓存
        /// </summary>
        public void Reset()
        {
            // The call binds to DataItem.Reset because that method is not virtual, so a
            // TrendDataItem's own Reset does not run here.
            foreach (DataItem item in Items.Values)
            {
                item.Reset();
            }
            Items.Clear();
        }

        public void Add(string name, DataItem item)
        {
            if (!Items.ContainsKey(name))
                Items.Add(name, item);
        }

        public double Avg(string name, int count)
        {
            if (Items.ContainsKey(name))
                return Items[name].Avg(count);
            else return 0;
        }

        public double Per(string name, int count)
        {
            if (Items.ContainsKey(name))
                return Items[name].Per(count);
            else return 0;
        }

        public double Avg2(string name, int count)
        {
            if (Items.ContainsKey(name))
                return Items[name].Avg2(count);
            else return 0;
        }

        public double Slope(string name, long time)
        {
            if (Items.ContainsKey(name))
                return Items[name].Slope(time);
            else return 0;
        }

    }
}
