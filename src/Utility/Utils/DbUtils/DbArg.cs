using System.Data;

namespace Utility.Utils.DbUtils
{
    /// <summary>
    /// One argument of a command or stored procedure.
    /// </summary>
    public class DbArg
    {
        /// <summary>
        /// 参数类型：各帮助类所用提供程序类型枚举的值（OleDbType、OracleDbType 或 OracleType）
        /// </summary>
        public int ArgType { get; set; }

        /// <summary>
        /// 参数长度，-1 或更小时由提供程序决定
        /// </summary>
        public int ArgSize { get; set; }

        /// <summary>
        /// 参数值
        /// </summary>
        public object ArgValue { get; set; }

        /// <summary>
        /// 参数方向
        /// </summary>
        public ParameterDirection ArgDirection { get; set; }
    }
}
