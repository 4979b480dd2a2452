namespace Pismire.Providers.PasswordEncode
{
    /// <summary>
    /// 不加密
    /// </summary>
    public class noencode : PasswordEncodeProvider
    {
        #region 方法

        /// <summary>
        /// 加密函数
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public override string Encode(string Value)
        {
           return Value;
        }

        /// <summary>
        /// 解密函数
        /// </summary>
        /// <param name="Value"></param>
        /// <returns></returns>
        public override string Decode(string Value)
        {
            return Value;
        }
        #endregion
    }
}
