using System.Collections.Generic;
using System.Data;

namespace MyDBTools
{
    /// <summary>
    /// 資料庫工具基底
    /// </summary>
    public class DBBaseTool
    {
        /// <summary>
        /// 參數集合
        /// </summary>
        public class ParameterCollection : List<IDataParameter>
        {
        }
    }
}
