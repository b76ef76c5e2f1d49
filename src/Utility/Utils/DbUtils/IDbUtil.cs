/*
 * Declares the operations a database helper offers: connecting, listing a table's columns, paged
 * selects and readers, updates, stored-procedure calls and closing. Overloads add either a
 * transaction passed by ref or DbArg arguments in a dictionary keyed by string. The interface only
 * fixes these signatures, so paging, separator handling and transaction use are up to each
 * implementing helper.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Utility.Utils.DbUtils
{
    /// <summary>
    /// The database helper's jobs, the same for OLE DB, Oracle's managed client and
    /// System.Data.OracleClient.
    /// </summary>
    public interface IDbUtil
    {
        void Connect();
        Dictionary<string, int> GetColumnList(string tableName);
        DataTable Select(string command, int pageSize, int pageIndex);
        DataTable Select(ref DbTransaction tran, string command, int pageSize, int pageIndex);
        DataTable Select(string command, int pageSize, int pageIndex, Dictionary<string, DbArg> args);
        DbDataReader Query(string command, int pageSize, int pageIndex);
        DbDataReader Query(string command, int pageSize, int pageIndex, Dictionary<string, DbArg> args);
        int Update(string command, string separator);
        int Update(ref DbTransaction tran, string command, string separator);
        int Update(string command, Dictionary<string, DbArg> args);
        DataSet RunProcedure(string procedureName, Dictionary<string, DbArg> args);
        void Close();
    }
}
