using System;

namespace NorveRel.CompressedDataBlock
{
    /// <summary>
    /// 压缩时的异常类
    /// </summary>
    public class MarkerCompressionException : Exception
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public MarkerCompressionException() : base()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">消息</param>
        public MarkerCompressionException(string message) : base(message)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">消息</param>
        /// <param name="innerException">内部异常</param>
        public MarkerCompressionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
