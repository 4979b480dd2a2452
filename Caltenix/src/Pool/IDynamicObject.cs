using System;

namespace Caltenix.Pool
{
    /// <summary>
    /// 可放入对象池的对象
    /// </summary>
    public interface IDynamicObject<T>
    {
        /// <summary>
        /// 按参数初始化对象
        /// </summary>
        void Create(object param);

        /// <summary>
        /// 取得池中对象所包装的实际对象
        /// </summary>
        T GetInnerObject();

        /// <summary>
        /// 对象是否仍然可用
        /// </summary>
        bool IsValidate();

        /// <summary>
        /// 对象归还到池中时释放占用
        /// </summary>
        void Release();
    }
}
