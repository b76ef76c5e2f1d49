// Stand-in for Oracle's managed client (Oracle.ManagedDataAccess.Client), whose NuGet package is
// served here only for .NET Core. It holds only the members that OracleUtils calls, and hands
// each call on to System.Data.OracleClient, which does the same work through the Oracle client.
// Each parameter is the System.Data.OracleClient parameter that the command runs with, so its
// type, size, value and direction go across as set, and output values are there after the call.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using OracleClient = System.Data.OracleClient;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Takes System.Data.OracleClient.OracleType's values; RefCursor is Cursor.
    /// </summary>
    public enum OracleDbType
    {
        /// <summary>
        /// Only RefCursor exists here, unlike the real OracleDbType with its many members, and any
        /// value set through OracleParameter.OracleDbType is read as an OracleType value.
        /// </summary>
        RefCursor = OracleClient.OracleType.Cursor
    }

    /// <summary>
    /// Unlike the real OracleConnection, this is not a DbConnection and does not implement
    /// IDisposable, so its Dispose is a plain method.
    /// </summary>
    public class OracleConnection
    {
        internal readonly OracleClient.OracleConnection Inner;

        public OracleConnection(string connectionString)
        {
            Inner = new OracleClient.OracleConnection(connectionString);
        }

        public void Open()
        {
            Inner.Open();
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(Inner.BeginTransaction());
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public class OracleTransaction : DbTransaction
    {
        internal readonly OracleClient.OracleTransaction Inner;

        internal OracleTransaction(OracleClient.OracleTransaction inner)
        {
            Inner = inner;
        }

        public override IsolationLevel IsolationLevel
        {
            get { return Inner.IsolationLevel; }
        }

        protected override DbConnection DbConnection
        {
            // Gives the System.Data.OracleClient connection, not this stub's OracleConnection as
            // the real transaction would.
            get { return Inner.Connection; }
        }

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }
    }

    public class OracleParameter
    {
        internal readonly OracleClient.OracleParameter Inner = new OracleClient.OracleParameter();

        public string ParameterName
        {
            get { return Inner.ParameterName; }
            set { Inner.ParameterName = value; }
        }

        public OracleDbType OracleDbType
        {
            get { return (OracleDbType)Inner.OracleType; }
            set { Inner.OracleType = (OracleClient.OracleType)value; }
        }

        public int Size
        {
            get { return Inner.Size; }
            set { Inner.Size = value; }
        }

        public object Value
        {
            get { return Inner.Value; }
            set { Inner.Value = value; }
        }

        public ParameterDirection Direction
        {
            get { return Inner.Direction; }
            set { Inner.Direction = value; }
        }
    }

    public class OracleParameterCollection
    {
        private readonly OracleClient.OracleParameterCollection inner;
        private readonly List<OracleParameter> parameters = new List<OracleParameter>();

        internal OracleParameterCollection(OracleClient.OracleParameterCollection inner)
        {
            this.inner = inner;
        }

        /// <summary>
        /// Only an int indexer over parameters added through Add, whereas the real collection can
        /// also be indexed by name.
        /// </summary>
        public OracleParameter this[int index]
        {
            get { return parameters[index]; }
        }

        public OracleParameter Add(OracleParameter parameter)
        {
            inner.Add(parameter.Inner);
            parameters.Add(parameter);
            return parameter;
        }
    }

    public class OracleCommand
    {
        internal readonly OracleClient.OracleCommand Inner;
        private OracleTransaction transaction;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            Inner = new OracleClient.OracleCommand(commandText, connection == null ? null : connection.Inner);
            Parameters = new OracleParameterCollection(Inner.Parameters);
        }

        public string CommandText
        {
            get { return Inner.CommandText; }
            set { Inner.CommandText = value; }
        }

        public CommandType CommandType
        {
            get { return Inner.CommandType; }
            set { Inner.CommandType = value; }
        }

        public OracleTransaction Transaction
        {
            get { return transaction; }
            set
            {
                transaction = value;
                Inner.Transaction = value == null ? null : value.Inner;
            }
        }

        public OracleParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return Inner.ExecuteNonQuery();
        }

        public DbDataReader ExecuteReader()
        {
            return Inner.ExecuteReader();
        }
    }

    public class OracleDataAdapter
    {
        private readonly OracleClient.OracleDataAdapter inner;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
            inner = new OracleClient.OracleDataAdapter(selectCommand.Inner);
        }

        public OracleCommand SelectCommand { get; private set; }

        public int Fill(DataTable dataTable)
        {
            return inner.Fill(dataTable);
        }

        public int Fill(DataSet dataSet)
        {
            return inner.Fill(dataSet);
        }
    }
}
