/*
 * Runs SQL through an OLE DB connection. Connect opens one connection and Close closes it, and
 * every query, update and procedure call in between shares it, so Connect must come first. Select
 * returns results as a filled DataTable and Query returns them as an open reader; both can page a
 * query by wrapping it in a ROWNUM subquery. Update either runs one statement or splits a text
 * into several and runs them in one transaction, which it commits itself or hands to the caller by
 * reference. Typed DbArg entries keyed by parameter name become OleDbParameter objects, and
 * RunProcedure also gives each one a direction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;

namespace Utility.Utils.DbUtils.OleDb
{
    public class OleDbUtils:IDbUtil
    {

        /// <summary>
        /// Null until Connect runs. Every method except the constructor and Connect dereferences
        /// it, so calling one of them first throws.
        /// </summary>
        private OleDbConnection conn;

        private string connStr = string.Empty;
        public OleDbUtils(string connStr)
        {
            this.connStr = connStr;
            this.conn = null;
        }
        public void Connect()
        {
            // Each call builds a new connection from the stored string and overwrites the field;
            // the object held before is not closed here.
            conn = new OleDbConnection(connStr);
            conn.Open();
        }
        /// <summary>
        /// Get all column name and column type in the indicated table,key is the column name,value is the column type
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Dictionary<string, int> GetColumnList(string tableName)
        {
            Dictionary<string, int> columns=new Dictionary<string,int>();
            // The restrictions are catalog, schema, table name and column name, in that order.
            // Only the table name is fixed, so a table of that name in any schema adds its rows.
            DataTable dt =this.conn.GetOleDbSchemaTable(
                System.Data.OleDb.OleDbSchemaGuid.Columns, new object[] {null,null,tableName, null });
            // When no schema table comes back, the caller gets an empty dictionary, not null.
            if (dt == null)
            {
                return columns;
            }
            
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // DATA_TYPE holds the column's OLE DB type code, which uses the same numbering as
                // OleDbType, and it is unboxed straight to int. Add throws if a column name comes
                // back twice, for example when two schemas hold a table of that name.
                columns.Add(dt.Rows[i]["COLUMN_NAME"].ToString(),
                    (int)dt.Rows[i]["DATA_TYPE"]);
            }
            return columns;
        }
        /// <summary>
        /// Execute select command by paged
        /// </summary>
        /// <param name="command">The command which need to be executed</param>
        /// <param name="pageSize">Record count on every page</param>
        /// <param name="pageIndex">Index of the current page,bege with 1</param>
        /// <returns></returns>
        public DataTable Select(string command, int pageSize, int pageIndex)
        {
            DataTable dt = null;
            bool paging = false;
            // Paging runs only when both values are positive; otherwise the command runs
            // unchanged. The inner ROWNUM caps the rows at the end of the page and the outer
            // filter drops the earlier pages. Example: pageSize 10, pageIndex 3 gives ROWNUM <= 30
            // and CG_COMM_RN >= 21, so rows 21 to 30. The command's own ORDER BY decides which
            // rows those are.
            if (pageIndex > 0 && pageSize > 0)
            {
                ////CG_COMM_RN = rownum
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
                paging = true;
            }

            OleDbDataAdapter da = new OleDbDataAdapter(new OleDbCommand(command, conn));
            dt  = new DataTable();
            da.Fill(dt );

            if (paging)
            {
                // Dropping the numbering column leaves the caller only the columns of its own
                // query.
                dt.Columns.Remove("CG_COMM_RN");////remove the no needs field
            }
            return dt;
        }
        /// <summary>
        /// Execute select command by paged
        /// </summary>
        /// <param name="command">The command which need to be executed</param>
        /// <param name="pageSize">Record count on every page</param>
        /// <param name="pageIndex">Index of the current page,bege with 1</param>
        /// <returns></returns>
        public DataTable Select(ref DbTransaction tran, string command, int pageSize, int pageIndex)
        {
            DataTable dt = null;
            bool paging = false;
            // A null transaction is replaced by a new one on the shared connection and passed back
            // through the ref parameter. This method never commits or rolls it back, so the caller
            // owns it.
            if (tran == null)
            {
                tran = conn.BeginTransaction();
            }
            if (pageIndex > 0 && pageSize > 0)
            {
                ////CG_COMM_RN = rownum
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
                paging = true;
            }
            OleDbDataAdapter da = new OleDbDataAdapter(new OleDbCommand(command, conn));
            // The as cast gives null for a transaction from another provider, and the command then
            // runs outside any transaction.
            da.SelectCommand.Transaction = tran as OleDbTransaction;
            dt = new DataTable();
            da.Fill(dt);

            if (paging)
            {
                dt.Columns.Remove("CG_COMM_RN");////Remove the no needs field
            }
            return dt;
        }
        public DataTable Select(string command, int pageSize, int pageIndex, Dictionary<string, DbArg> args)
        {
            DataTable dt = null;
            OleDbCommand cmd = null;
            OleDbParameter param = null;
            bool paging = false;

            if (pageIndex > 0 && pageSize > 0)
            {
                ////CG_COMM_RN = rownum
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
                paging = true;
            }
            cmd = new OleDbCommand(command, conn);
            // Parameters are added in the dictionary's enumeration order. OLE DB text commands
            // bind parameters by position to ? markers, so that order must match the markers, and
            // the key serves only as a name.
            foreach(string key in args.Keys)
            {
                param = new OleDbParameter();
                param.ParameterName = key;
                param.OleDbType = (OleDbType)(args[key].ArgType);
                // An ArgSize of -1 or less leaves Size at the provider default.
                if (args[key].ArgSize > -1)
                {
                    param.Size = args[key].ArgSize;
                }
                param.Value = args[key].ArgValue;
                cmd.Parameters.Add(param);
            }
            OleDbDataAdapter da = new OleDbDataAdapter(cmd);
            dt = new DataTable();
            da.Fill(dt);

            if (paging)
            {
                dt.Columns.Remove("CG_COMM_RN");////Remove the no needs field
            }
            return dt;
        }
        public DbDataReader  Query(string command, int pageSize, int pageIndex)
        {
            // This is the same page wrapping as Select, but the CG_COMM_RN column is not removed
            // here, so a paged reader carries it as its last column.
            if (pageIndex > 0 && pageSize > 0)
            {
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
            }
            OleDbCommand cmd = new OleDbCommand(command, conn);
            // The reader is left open on the shared connection, and closing it is up to the
            // caller.
            return cmd.ExecuteReader();
        }
        public DbDataReader Query(string command, int pageSize, int pageIndex, Dictionary<string, DbArg> args)
        {
            OleDbCommand cmd = null;
            OleDbParameter param = null;

            if (pageIndex > 0 && pageSize > 0)
            {
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
            }
            cmd = new OleDbCommand(command, conn);
            foreach (string key in args.Keys)
            {
                param = new OleDbParameter();
                param.ParameterName = key;
                param.OleDbType = (OleDbType)(args[key].ArgType);
                if (args[key].ArgSize > -1)
                {
                    param.Size = args[key].ArgSize;
                }
                param.Value = args[key].ArgValue;
                cmd.Parameters.Add(param);
            }
            return cmd.ExecuteReader();
        }
        /// <summary>
        /// Execute the update(delete,insert,update) command
        /// </summary>
        /// <param name="command">The command which will be executed</param>
        /// <param name="separator">The separtor if the command contains multi-batch command</param>
        /// <returns>The record count which effected</returns>
        public int Update(string command, string separator)
        {
            OleDbCommand cmd = null;
            int i = 0;
            // A blank or whitespace-only separator runs the whole text as one statement, outside
            // any transaction. Trim is called on separator, so it must not be null.
            if (separator.Trim() == "")
            {
                cmd = new OleDbCommand(command, conn);
                return cmd.ExecuteNonQuery();
            }
            OleDbTransaction tran = null;
            // Every character of separator is a split point. With ";" the text "UPDATE a SET x=1;
            // DELETE FROM b;" yields two statements and one empty piece, which the loop skips. A
            // separator character inside a literal splits the text there as well.
            string[] batchs = command.Split(separator.ToCharArray());
            try
            {
                tran = conn.BeginTransaction();
                for (int j = 0; j < batchs.Length; j++)
                {
                    if (batchs[j].Trim() == "")
                    {
                        continue;
                    }
                    cmd = new OleDbCommand(batchs[j], conn);
                    cmd.Transaction = tran;
                    // The result is the sum of the affected-row counts of all the statements.
                    i += cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
            catch
            {
                // On any failure all the statements are rolled back together and the exception is
                // rethrown, so no partial count ever reaches the caller.
                i = 0;
                if (tran != null) { tran.Rollback(); }
                throw;
            }
            return i;
        }
        public int Update(ref DbTransaction tran, string command, string separator)
        {
            OleDbCommand cmd = null;
            int i = 0;
            // With a blank separator the command runs in the caller's transaction, or in none if
            // tran is null; this path starts no transaction.
            if (separator.Trim() == "")
            {
                cmd = new OleDbCommand(command, conn);
                cmd.Transaction = tran as OleDbTransaction;
                return cmd.ExecuteNonQuery();
            }

            string[] batchs = command.Split(separator.ToCharArray());
            // A transaction is begun only when statements are split. It is left open, and
            // committing or rolling it back, including after an exception, is up to the caller
            // holding the ref.
            if (tran == null)
            {
                tran = conn.BeginTransaction();
            }
            for (int j = 0; j < batchs.Length; j++)
            {
                if (batchs[j].Trim() == "")
                {
                    continue;
                }
                cmd = new OleDbCommand(batchs[j], conn);
                cmd.Transaction = tran as OleDbTransaction;
                i += cmd.ExecuteNonQuery();
            }
            return i;
        }

        public int Update(string command, Dictionary<string, DbArg> args)
        {
            OleDbCommand cmd = null;
            OleDbParameter param = null;
            cmd = new OleDbCommand(command, conn);
            // Parameters are built as in the parameterised Select, by position in enumeration
            // order, and the result is the affected-row count of the single statement.
            foreach (string key in args.Keys)
            {
                param = new OleDbParameter();
                param.ParameterName = key;
                param.OleDbType = (OleDbType)(args[key].ArgType);
                if (args[key].ArgSize > -1)
                {
                    param.Size = args[key].ArgSize;
                }
                param.Value = args[key].ArgValue;
                cmd.Parameters.Add(param);
            }
            return cmd.ExecuteNonQuery();
        }
        public DataSet RunProcedure(string procedureName, Dictionary<string, DbArg> args)
        {
            OleDbCommand cmd = null;
            OleDbParameter param = null;

            // Collects the argument values after the call, one column per key, in the order of the
            // parameters.
            DataTable dt = new DataTable();
            DataSet ds = null;
            cmd = new OleDbCommand("", conn);

            cmd.CommandText = procedureName;
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (string key in args.Keys)
            {
                dt.Columns.Add(key);
                param = new OleDbParameter();
                param.ParameterName = key;
                param.OleDbType = (OleDbType)(args[key].ArgType);
                if (args[key].ArgSize > -1)
                {
                    param.Size = args[key].ArgSize;
                }
                ParameterDirection dir = args[key].ArgDirection;
                // Only Input and InputOutput arguments get a value. Output and ReturnValue
                // parameters start empty and the provider fills them during execution.
                if (dir == ParameterDirection.Input || dir == ParameterDirection.InputOutput)
                {
                    param.Value = args[key].ArgValue;
                }
                param.Direction = args[key].ArgDirection;
                cmd.Parameters.Add(param);
            }
            ds = new DataSet();
            cmd.ExecuteNonQuery();
            // Parameter i and column i were both added for the i-th key of the same enumeration,
            // so the index pairs each value with its key's column. The columns were added by name
            // only and so take the default string type. Example: p_id (Input, 5) and p_total
            // (Output) give one row holding p_id and the total the procedure wrote.
            DataRow dr = dt.NewRow();
            for (int i = 0; i < args.Count; i++)
            {
                dr[i] = cmd.Parameters[i].Value;
            }
            dt.Rows.Add(dr);
            // The parameter table is the only table of the returned DataSet.
            ds.Tables.Add(dt);
            return ds;
        }
        /// <summary>
        /// Close the connection which connecting to the database
        /// </summary>
        public void Close()
        {
            // Throws if Connect was never called, because conn is still null.
            conn.Close();
        }
    }
}
