/*
 * Holds one text replacement pair, LookFor and SendTo, as a serializable value with no logic of
 * its own.
 */
using System;

namespace Caltenix.Web.HttpModule
{
    /// <summary>
    /// 文本替换规则
    /// </summary>
    [Serializable()]
    public class TextReplaceRules
    {
        private string _LookFor;
        private string _SendTo;

        public string LookFor
        {
            get { return _LookFor; }
            set { _LookFor = value; }
        }

        public string SendTo
        {
            get { return _SendTo; }
            set { _SendTo = value; }
        }
    }
}
