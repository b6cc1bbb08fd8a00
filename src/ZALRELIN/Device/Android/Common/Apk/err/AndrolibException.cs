using System;

namespace ZALRELIN.Device.Android.Common.Apk.err
{
    /// <summary>
    /// 异常类型
    /// </summary>
    public class AndrolibException : Exception
    {
        /// <summary>
        /// 构建实例
        /// </summary>
        public AndrolibException()
        {
        }

        /// <summary>
        /// 构建实例
        /// </summary>
        /// <param name="message">错误信息</param>
        public AndrolibException(String message): base(message)
        {
        }
        
        /// <summary>
        /// 构建实例
        /// </summary>
        /// <param name="message">错误信息</param>
        /// <param name="cause">内部异常</param>
        public AndrolibException(String message, Exception cause): base(message, cause)
        {
        }
    }

    /// <summary>
    /// 未定义资源异常
    /// </summary>
    public class UndefinedResObject : AndrolibException
    {
        /// <summary>
        /// 构建实例
        /// </summary>
        /// <param name="message">错误信息</param>
        /// <param name="cause">内部异常</param>
        public UndefinedResObject(String message, Exception cause): 
            base(message, cause)
        {}

        /// <summary>
        /// 构建实例
        /// </summary>
        /// <param name="message">错误信息</param>
        public UndefinedResObject(String message):
            base(message)
        {}
        
        /// <summary>
        /// 构建实例
        /// </summary>
        public UndefinedResObject()
        {}
    }
}
