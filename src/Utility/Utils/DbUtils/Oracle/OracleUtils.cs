/*
 * Runs SQL against Oracle through the managed ODP.NET provider. Connect opens one connection, and
 * Close closes and disposes it; every other method needs Connect to have run first. Select returns
 * a filled DataTable and Query an open reader, and both can page a query by wrapping it in a
 * ROWNUM subquery. Update runs one statement or splits a text into several, inside its own
 * committed transaction or inside one passed back to the caller by reference. RunProcedure calls a
 * stored procedure, gathers any REF CURSOR results as tables and appends a last table of parameter
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace Utility.Utils.DbUtils.Oracle
{
    public class OracleUtils:IDbUtil
    {
        /// <summary>
        /// Null until Connect runs. Every method except the constructor and Connect dereferences
        /// it, so calling one of them first throws.
        /// </summary>
        private OracleConnection conn;

        private string connStr = string.Empty;
        public OracleUtils(string connStr)
        {
            this.connStr = connStr;
            this.conn = null;
        }
        public void Connect()
        {
            // Each call creates a fresh connection and overwrites the field, which is what lets
            // Connect run again after Close has disposed the previous one.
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
            // The value is the column's OracleDbType, the enum that ArgType is cast to. The select reads
            // no rows; only its schema table is used.
            Dictionary<string, int> columns = new Dictionary<string, int>();
            // The table name goes into the text exactly as passed, so it may carry a schema prefix
            // or a quoted identifier, and it must name something a SELECT can read.
            OracleCommand cmd = new OracleCommand("SELECT * FROM " + tableName + " WHERE 1=0", conn);
            // The using block disposes the reader even if Add throws, which frees the shared
            // connection for the next command.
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
            // Paging runs only when both values are positive. Oracle's ROWNUM >= N never matches
            // for N above 1, so the rows are numbered in the inner query and the lower bound is
            // applied to that number outside. Example: pageSize 20, pageIndex 2 gives ROWNUM <= 40
            // and CG_COMM_RN >= 21, so rows 21 to 40 in the order the command itself sets.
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
            if (pageIndex > 0 && pageSize > 0)
            {
                ////CG_COMM_RN = rownum
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
                paging = true;
            }
            // A null transaction is replaced by a new one on the shared connection and returned
            // through the ref parameter. Nothing here commits or rolls it back, so the caller owns
            // it.
            if (tran == null)
            {
                tran = conn.BeginTransaction();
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
            // ODP.NET binds parameters by position unless BindByName is set, and it is not set
            // here. The dictionary's enumeration order must therefore match the order of the
            // placeholders in the command.
            foreach(string key in args.Keys)
            {
                param = new OracleParameter();
                param.ParameterName = key;
                param.OracleDbType = (OracleDbType)(args[key].ArgType);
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
            // The command is wrapped as in Select, but CG_COMM_RN stays in the result, so a paged
            // reader carries it as its last column.
            if (pageIndex > 0 && pageSize > 0)
            {
                command = "SELECT * FROM ( SELECT A.*, ROWNUM CG_COMM_RN FROM (" + command + ") A WHERE ROWNUM <= " + pageSize * pageIndex + ") WHERE CG_COMM_RN >= " + (pageSize * (pageIndex - 1) + 1) + "";
            }
            OracleCommand cmd = new OracleCommand(command, conn);
            // The reader stays open on the shared connection, and the caller is responsible for
            // closing it.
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
                param.OracleDbType = (OracleDbType)(args[key].ArgType);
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
            // A blank or whitespace-only separator runs the whole text once, outside any
            // transaction. Trim is called on separator, so it must not be null.
            if (separator.Trim() == "")
            {
                cmd = new OracleCommand(command, conn);
                return cmd.ExecuteNonQuery();
            }
            OracleTransaction tran = null;
            // Every character of the separator is a split point. Empty or whitespace-only pieces
            // are skipped below, so a trailing separator is harmless.
            string[] batchs = command.Split(separator.ToCharArray());
            try
            {
                // All the pieces share this transaction. It commits only after every piece
                // succeeds; on any failure everything is rolled back and the exception is
                // rethrown.
                tran = conn.BeginTransaction();
                for (int j = 0; j < batchs.Length; j++)
                {
                    if (batchs[j].Trim() == "")
                    {
                        continue;
                    }
                    cmd = new OracleCommand(batchs[j], conn);
                    cmd.Transaction = tran;
                    // The returned count is the sum of the affected-row counts of every executed
                    // piece.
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
            // With a blank separator the command runs in the caller's transaction, or in none if
            // tran is null; this path starts no transaction.
            if (separator.Trim() == "")
            {
                cmd = new OracleCommand(command, conn);
                cmd.Transaction = tran as OracleTransaction;
                return cmd.ExecuteNonQuery();
            }

            string[] batchs = command.Split(separator.ToCharArray());
            // A transaction begun here is returned through the ref parameter and left open.
            // Committing or rolling back, including after an exception from a later piece, is up
            // to the caller.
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
            // Parameters bind by position in enumeration order, as in the parameterised Select,
            // and the result is the affected-row count.
            foreach (string key in args.Keys)
            {
                param = new OracleParameter();
                param.ParameterName = key;
                param.OracleDbType = (OracleDbType)(args[key].ArgType);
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
            // Set when any argument is a REF CURSOR, whatever its direction. It switches execution
            // from ExecuteNonQuery to an adapter Fill, which turns each returned cursor into a
            // table of ds.
            bool hasReader = false;
            cmd = new OracleCommand("", conn);

            cmd.CommandText = procedureName;
            cmd.CommandType = CommandType.StoredProcedure;
            foreach (string key in args.Keys)
            {
                dt.Columns.Add(key);            
                param = new OracleParameter();
                param.ParameterName = key;
                param.OracleDbType = (OracleDbType)(args[key].ArgType);
                if ((OracleDbType)(args[key].ArgType) == OracleDbType.RefCursor)
                {
                    hasReader = true;
                }
       
                if (args[key].ArgSize > -1)
                {
                    param.Size = args[key].ArgSize;
                }
                ParameterDirection dir = args[key].ArgDirection;
                // Only Input and InputOutput arguments get a value; Output and ReturnValue
                // parameters are filled by the provider.
                if (dir == ParameterDirection.Input || dir == ParameterDirection.InputOutput)
                {
                    param.Value = args[key].ArgValue;
                }
                param.Direction = args[key].ArgDirection;
                cmd.Parameters.Add(param);
            }
            ds = new DataSet();
            // Either branch runs the procedure exactly once, and the output parameters hold their
            // values afterwards.
            if(hasReader)
            {
                new OracleDataAdapter(cmd).Fill(ds);
            }
            else
            {
                cmd.ExecuteNonQuery();
            }
            DataRow dr = dt.NewRow();
            // A cursor parameter's cell holds its ordinal among the cursor parameters, not its
            // value, and that ordinal is the index of the cursor's table in ds. Example: p_in, c1
            // (RefCursor), c2 (RefCursor) and p_out give tables 0 and 1 for c1 and c2, and table 2
            // holds the row p_in, 0, 1, p_out.
            int cursorCount = 0;
            for(int i =0 ;i<args.Count;i++)
            {
                if(cmd.Parameters[i].OracleDbType == OracleDbType.RefCursor)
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
            // The parameter table is added after any cursor tables, so it is always the last table
            // in ds.
            ds.Tables.Add(dt);
            return ds;
            
        }
        /// <summary>
        /// Close the connection which connecting to the database
        /// </summary>
        public void Close()
        {
            conn.Close();
            // Dispose releases the connection object. A later Connect builds a new one, so the
            // instance can be reconnected.
            conn.Dispose();
        }
    }
}
