/*
 * Runs SQL against Oracle through System.Data.OracleClient. Connect opens one connection, and
 * Close closes it; every other method needs Connect to have run first. Select fills a DataTable
 * and Query returns an open reader, and both can restrict a query to one page by wrapping it in a
 * ROWNUM subquery. Update runs one statement or a separator-split batch, either in a transaction
 * it commits itself or in one handed back to the caller. RunProcedure calls a stored procedure,
 * turns returned cursors into tables and appends a final table holding every parameter's value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Data.Common;


namespace Utility.Utils.DbUtils.Oracle9i
{
    public class Oracle9iUtils:IDbUtil
    {
        /// <summary>
        /// Null until Connect runs. Every method except the constructor and Connect dereferences
        /// it, so calling one of them first throws.
        /// </summary>
        private OracleConnection conn;

        private string connStr = string.Empty;
        public Oracle9iUtils(string connStr)
        {
            this.connStr = connStr;
            this.conn = null;
        }
        public void Connect()
        {
            // Each call creates a new connection from the stored string and overwrites the field;
            // the object held before is not closed here.
            conn = new OracleConnection(connStr);
            conn.Open();
        }
        /// <summary>
        /// Get all column name and column type in the indicated table,key is the column name,value is the column type
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public Dictionary<string, int> GetColumnList(string tableName)
        {
            // The value is the column's OracleType, the enum that ArgType is cast to. The select
            // reads no rows; only its schema table is used.
            Dictionary<string, int> columns = new Dictionary<string, int>();
            // The table name is inserted as given, so it may include a schema prefix, and the
            // filter 1=0 makes the query return only its shape.
            OracleCommand cmd = new OracleCommand("SELECT * FROM " + tableName + " WHERE 1=0", conn);
            // Disposing the reader through using frees the connection for later commands, even if
            // Add throws on a repeated column name.
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                foreach (DataRow row in reader.GetSchemaTable().Rows)
                {
                    columns.Add(row["ColumnName"].ToString(), Convert.ToInt32(row["ProviderType"]));
                }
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
            // Paging runs only when both values are positive. Because ROWNUM >= N never matches
            // for N above 1, numbering happens inside and the lower bound outside. Example:
            // pageSize 25, pageIndex 4 gives ROWNUM <= 100 and CG_COMM_RN >= 76, so rows 76 to 100
            // in the command's own order.
            if (pageIndex > 0 && pageSize > 0)
            {
                ////CG_COMM_RN = rownum
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
                paging = true;
            }

            OracleDataAdapter da = new OracleDataAdapter(new OracleCommand(command, conn));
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
            // A null transaction is replaced by a new one on the shared connection and returned
            // through the ref parameter. Committing or rolling it back is left to the caller.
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
            OracleDataAdapter da = new OracleDataAdapter(new OracleCommand(command, conn));
            // The as cast gives null for a transaction from another provider, and the fill then
            // runs outside any transaction.
            da.SelectCommand.Transaction = tran as OracleTransaction;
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
            OracleCommand cmd = null;
            OracleParameter param = null;
            bool paging = false;

            if (pageIndex > 0 && pageSize > 0)
            {
                ////CG_COMM_RN = rownum
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
                paging = true;
            }
            cmd = new OracleCommand(command, conn);
            // Each key becomes a parameter name and each ArgType is read as an OracleType value;
            // parameters are added in the dictionary's enumeration order.
            foreach(string key in args.Keys)
            {
                param = new OracleParameter();
                param.ParameterName = key;
                param.OracleType = (OracleType)(args[key].ArgType);
                // An ArgSize of -1 or less leaves Size at the provider default.
                if (args[key].ArgSize > -1)
                {
                    param.Size = args[key].ArgSize;
                }
                param.Value = args[key].ArgValue;
                cmd.Parameters.Add(param);
            }
            OracleDataAdapter da = new OracleDataAdapter(cmd);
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
            // The command is wrapped as in Select, but the CG_COMM_RN column is kept, so a paged
            // reader has it as its last column.
            if (pageIndex > 0 && pageSize > 0)
            {
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
            }
            OracleCommand cmd = new OracleCommand(command, conn);
            // The reader remains open on the shared connection, and closing it is left to the
            // caller.
            return cmd.ExecuteReader();
        }
        public DbDataReader Query(string command, int pageSize, int pageIndex, Dictionary<string, DbArg> args)
        {
            OracleCommand cmd = null;
            OracleParameter param = null;

            if (pageIndex > 0 && pageSize > 0)
            {
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
            }
            cmd = new OracleCommand(command, conn);
            foreach (string key in args.Keys)
            {
                param = new OracleParameter();
                param.ParameterName = key;
                param.OracleType = (OracleType)(args[key].ArgType);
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
            OracleCommand cmd = null;
            int i = 0;
            // A blank or whitespace-only separator runs the text as one statement without a
            // transaction. Trim is called on separator, so it must not be null.
            if (separator.Trim() == "")
            {
                cmd = new OracleCommand(command, conn);
                return cmd.ExecuteNonQuery();
            }
            OracleTransaction tran = null;
            // Each character of separator is a split point. With ";" the text "INSERT INTO t
            // VALUES (1); INSERT INTO t VALUES (2);" yields two statements and a trailing empty
            // piece, which the loop skips.
            string[] batchs = command.Split(separator.ToCharArray());
            try
            {
                // One transaction covers every piece. It commits after the last piece succeeds,
                // and any failure rolls all of them back and rethrows.
                tran = conn.BeginTransaction();
                for (int j = 0; j < batchs.Length; j++)
                {
                    if (batchs[j].Trim() == "")
                    {
                        continue;
                    }
                    cmd = new OracleCommand(batchs[j], conn);
                    cmd.Transaction = tran;
                    // The result adds up the affected-row counts of all the executed pieces.
                    i += cmd.ExecuteNonQuery();
                }
                tran.Commit();
            }
            catch
            {
                i = 0;
                if (tran != null) { tran.Rollback(); }
                throw;
            }
            return i;
        }
        public int Update(ref DbTransaction tran, string command, string separator)
        {
            OracleCommand cmd = null;
            int i = 0;
            // With a blank separator the command joins the caller's transaction, or none if tran
            // is null; no transaction is started on this path.
            if (separator.Trim() == "")
            {
                cmd = new OracleCommand(command, conn);
                cmd.Transaction = tran as OracleTransaction;
                return cmd.ExecuteNonQuery();
            }

            string[] batchs = command.Split(separator.ToCharArray());
            // A transaction started here goes back through the ref parameter and is never
            // committed or rolled back in this method, even when a piece throws.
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
                cmd = new OracleCommand(batchs[j], conn);
                cmd.Transaction = tran as OracleTransaction;
                i += cmd.ExecuteNonQuery();
            }
            return i;
        }

        public int Update(string command, Dictionary<string, DbArg> args)
        {
            OracleCommand cmd = null;
            OracleParameter param = null;
            cmd = new OracleCommand(command, conn);
            // Parameters are built as in the parameterised Select, and the result is the
            // affected-row count of the one statement.
            foreach (string key in args.Keys)
            {
                param = new OracleParameter();
                param.ParameterName = key;
                param.OracleType = (OracleType)(args[key].ArgType);
                if (args[key].ArgSize > -1)
                {
                    param.Size = args[key].ArgSize;
                }
                param.Value = args[key].ArgValue;
                cmd.Parameters.Add(param);
            }
            return cmd.ExecuteNonQuery();
        }
        public DataSet RunProcedure(string procedureName,  Dictionary<string, DbArg> args)
        {
            OracleCommand cmd = null;
            OracleParameter param = null; 
   
            DataTable dt = new DataTable();
            DataSet ds = null;
            // Set when any argument's type is Cursor, whatever its direction. It makes the
            // procedure run through an adapter Fill, which turns each returned cursor into a table
            // of ds, instead of through ExecuteNonQuery.
            bool hasReader = false;
            cmd = new OracleCommand("", conn);

            cmd.CommandText = procedureName;
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (string key in args.Keys)
            {
                dt.Columns.Add(key);            
                param = new OracleParameter();
                param.ParameterName = key;
                param.OracleType = (OracleType)(args[key].ArgType);
                if ((OracleType)(args[key].ArgType) == OracleType.Cursor)
                {
                    hasReader = true;
                }
       
                if (args[key].ArgSize > -1)
                {
                    param.Size = args[key].ArgSize;
                }
                ParameterDirection dir = args[key].ArgDirection;
                // Only Input and InputOutput arguments carry a value in; Output and ReturnValue
                // parameters are filled by the provider.
                if (dir == ParameterDirection.Input || dir == ParameterDirection.InputOutput)
                {
                    param.Value = args[key].ArgValue;
                }
                param.Direction = args[key].ArgDirection;
                cmd.Parameters.Add(param);
            }
            ds = new DataSet();
            // Either branch executes the procedure exactly once, after which the output parameters
            // hold their values.
            if(hasReader)
            {
                new OracleDataAdapter(cmd).Fill(ds);
            }
            else
            {
                cmd.ExecuteNonQuery();
            }
            DataRow dr = dt.NewRow();
            // Cursor parameters get their ordinal among cursors instead of a value, which is the
            // index of their table in ds. Example: args a (Input), r1 (Cursor), b (Output) give
            // table 0 for r1, and table 1 holds the row a, 0, b.
            int cursorCount = 0;
            for(int i =0 ;i<args.Count;i++)
            {
                if(cmd.Parameters[i].OracleType == OracleType.Cursor)
                {
                    dr[i] = cursorCount;
                    cursorCount++;
                }
                else
                {
                    dr[i] = cmd.Parameters[i].Value;
                }
            }
            dt.Rows.Add(dr);
            // The parameter table is added after any cursor tables, so it is always the last
            // table.
            ds.Tables.Add(dt);
            return ds;
            
        }
        /// <summary>
        /// Close the connection which connecting to the database
        /// </summary>
        public void Close()
        {
            // Only closes the connection. A later Connect creates a new connection object anyway.
            conn.Close();
        }
    }
}
