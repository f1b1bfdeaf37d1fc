/*
 * Builds the text of a possibly nested if statement. Parse writes the condition and the then
 * branch, using ContentIf's own Parse in place of Content when ContentIf is set. It adds an else
 * branch only when ElseContent or ElseContentIf is set. Example: Condition a>1, Content b=2 and
 * ElseContent b=3 give "if (a>1) then b=2 else b=3  end".
 */
using System;
using Torrozo.Core.RT.Log;

namespace EPCommon.Model.Scripts
{
    public class ScriptIf
    {
        private ScriptIf container = null;
        /// <summary>
        /// Follows container links upward and returns the outermost ScriptIf, or this one when it
        /// has no container.
        /// </summary>
        public ScriptIf Container
        {
            get
            {
                if (container == null)
                    return this;

                return container.Container;
            }
            set { container = value;}
        }
        public string Condition = null;
        public string Content = null;
        public ScriptIf ContentIf = null;
        public string ElseCondition = null;
        public string ElseContent = null;
        public ScriptIf ElseContentIf = null;

        public ScriptIf(string condition, ScriptIf container = null)
        {
            Condition = condition;
            Container = container;
        }

        public string Parse()
        {
            try
            {
                string str = "if (" + Condition + ") then";

                if (ContentIf == null)
                {
                    str += " " + Content;
                }
                else
                {
                    str += " " + ContentIf.Parse();
                }

                if (ElseContent != null|| ElseContentIf!=null)
                {
                    if (ElseContentIf == null)
                    {
                        str += " else " + ElseContent;
                    }
                    else
                    {
                        str += " else " + ElseContentIf.Parse();
                    }
                }

                str += "  end";

                return str;
            }
            catch(Exception e)
            {
                // Logs the exception and returns null rather than partial text.
                LOG.Error(e.Message);
                return null;
            }
        }
    }
}
