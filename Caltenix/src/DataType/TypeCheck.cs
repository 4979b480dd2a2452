using System;
using System.Web;

namespace Caltenix.DataType
{
    /// <summary>
    /// 类型检查.
    /// </summary>
    public class TypeCheck
    {
        public bool IsInt32(string Value, int MinValue, int MaxValue)
        {
            if (!Microsoft.VisualBasic.Information.IsNumeric(Value))
            {
                return false;
            }
            else
            {
                int T;
                if (!int.TryParse(Value, out T))
                {
                    return false;
                }
                if (T < MinValue || T > MaxValue)
                {
                    return false;
                }
                else return true;
            }

        }

        public bool IsBoolean(string Value)
        {
            string T = Value.ToLower();
            if (T == "true" || T == "false" || T == "1" || T == "0")
            {
                return true;
            }
            else return false;
        }
    }
}
