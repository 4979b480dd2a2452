/*
 * Column names shared by every table: ID, creation time and update time.
 */
namespace Pismire.Components
{
    /// <summary>
    /// 创建基本类来存储参考代码安全的数据表的字段
    /// </summary>
    public class DbFieldNameBase
    {
        public string ID = "ID";
        public string AddTime = "AddTime";
        public string UpdateTime = "UpdateTime";
    }
}
