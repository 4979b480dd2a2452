/*
 * Checks whether a string holds an Int32 within an inclusive range, or a boolean-like token, and
 * returns true or false rather than a converted value.
 */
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
                int number;
                // IsNumeric also accepts text such as "1.5", so TryParse is still needed to reject
                // non-integers and values beyond Int32.
                if (!int.TryParse(Value, out number))
                {
                    return false;
                }
                if (number < MinValue || number > MaxValue)
                {
                    return false;
                }
                else return true;
            }

        }

        public bool IsBoolean(string Value)
        {
            string lower = Value.ToLower();
            // Unlike Convert.ToBoolean, "1" and "0" count as boolean here, and matching ignores
            // case through ToLower.
            if (lower == "true" || lower == "false" || lower == "1" || lower == "0")
            {
                return true;
            }
            else return false;
        }
    }
}
