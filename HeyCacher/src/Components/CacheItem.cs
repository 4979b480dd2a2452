/*
 * Holds one cache entry: its key, value, priority, refresh action and expiration policies, all set
 * by the constructor and read through getters. The value lives in one of two forms. SerializeValue
 * turns the object into bytes through Caltenix.Serialization and clears the object,
 * DeserializeValue does the reverse, and ValueIsSerialize records which form is current. realValue
 * and EqualsValue consult that flag, so callers see or compare whichever form is held.
 * XmlSerializeValue is set only by the constructor and passed in both directions, so bytes are
 * read back in the mode they were written.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using System.Security.Permissions;
using HeyCacher.Components.Expirations;

namespace HeyCacher.Components
{
    /// <summary>
    /// 该类用于定义缓存对象信息
    /// </summary>
    [Serializable]
    public class CacheItem
    {
        private string m_key;
        private object m_value;
        /// <summary>
        /// Serialized form of the value; filled only while ValueIsSerialize is true, and set back
        /// to null by DeserializeValue.
        /// </summary>
        private byte[] m_valuebyte;
        private CacheItemPriority m_priority;
        private object m_RefreshAction;
        /// <summary>
        /// When the constructor gets no expirations through params this is an empty array; it is
        /// null only if null is passed explicitly.
        /// </summary>
        private ICacheItemExpiration[] m_Expirations = null;

        private bool ValueIsSerialize = false;
        private bool XmlSerializeValue = false;
        

        /// <summary>
        /// 缓存对象名称
        /// </summary>
        public string Key
        {
            get
            {
                return this.m_key;
            }
        }

        /// <summary>
        /// 缓存值
        /// </summary>
        public object Value
        {
            get
            {
                return this.m_value;
            }
        }

        /// <summary>
        /// 获取实际存储值，无论是否序列化
        /// </summary>
        public object realValue
        {
            get
            {
                // While serialized, Value returns null and only this property exposes the bytes.
                if (this.ValueIsSerialize)
                    return this.m_valuebyte;
                else
                    return this.m_value;
            }
        }

        /// <summary>
        /// 缓存的优先级，异常我们约定，每个缓存都需要填上该属性
        /// 缓存的释放遵循此优先级权重。
        /// </summary>
        public CacheItemPriority Priority
        {
            get
            {
                return this.m_priority;
            }
        }

        /// <summary>
        /// 刷新动作（实现IRefreshAction接口的对象）
        /// </summary>
        public object RefreshAction
        {
            get
            {
                return this.m_RefreshAction;
            }
        }

        /// <summary>
        /// 过期策略数组
        /// </summary>
        public ICacheItemExpiration[] Expirations
        {
            get
            {
                return this.m_Expirations;
            }
        }

        /// <summary>
        /// 构造函数，初始化信息
        /// </summary>
        /// <param name="key">缓存名称</param>
        /// <param name="value">缓存值</param>
        /// <param name="xmlSerializeValue">是否使用XML序列化缓存值</param>
        /// <param name="priority">优先级</param>
        /// <param name="RefreshAction">刷新方法</param>
        /// <param name="expirations">过期策略数组</param>
        public CacheItem(string key, object value, bool xmlSerializeValue, CacheItemPriority priority, object RefreshAction, params ICacheItemExpiration[] expirations)
        {
            this.m_key = key;
            this.m_value = value;
            this.XmlSerializeValue = xmlSerializeValue;
            this.m_priority = priority;
            this.m_RefreshAction = RefreshAction;
            this.m_Expirations = expirations;
        }

        /// <summary>
        /// 序列化Value
        /// </summary>
        public void SerializeValue()
        {
            this.m_valuebyte = Caltenix.Serialization.Serialize(this.m_value, XmlSerializeValue);
            // Dropping the object keeps a single live form, so Value reads null until
            // DeserializeValue runs.
            this.m_value = null;
            this.ValueIsSerialize = true;
        }

        /// <summary>
        /// 反序列化Value
        /// </summary>
        public void DeserializeValue()
        {
            this.m_value = Caltenix.Serialization.Deserialize(this.m_valuebyte, XmlSerializeValue);
            this.m_valuebyte = null;
            this.ValueIsSerialize = false;
        }

        /// <summary>
        /// 对比是否和缓存的实际值相等
        /// </summary>
        /// <param name="value">要对比的值</param>
        /// <returns>相等返回True，否则false</returns>
        public bool EqualsValue(object value)
        {
            bool isEqual;

            if (this.ValueIsSerialize)
            {
                // Arrays are compared element by element, so a different byte array with the same
                // length and bytes counts as equal, e.g. {1,2} against a new {1,2} gives true.
                isEqual = this.m_valuebyte != null && System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(this.m_valuebyte, value);
            }
            else
            {
                isEqual = this.m_value != null && this.m_value.Equals(value);
            }

            // Covers null on both sides: with nothing stored and value null both branches above
            // give false, so this makes EqualsValue(null) true.
            if (!isEqual && this.m_valuebyte == null && this.m_value == null && value == null)
            {
                isEqual = true;
            }

            return isEqual;
        }
    }
}
