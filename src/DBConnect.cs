/*
 * Wraps one SQL Server connection, opened in the constructor and shared by every query, update and
 * scalar call made through an instance. Query methods fill a new DataSet through a SqlDataAdapter
 * and keep both the adapter and the set in fields. GetRows and GetField read the first table of
 * the last kept set, and CommitDataSet writes changes back through the last adapter, so both need
 * an earlier GetDataSet call. The update methods report an exception as -1 instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Utilities
{
    public class DBConnect
    {
        // ADO objects
        private System.Data.SqlClient.SqlConnection myConnectionSql;
        private SqlCommand objCmd;
        private SqlDataReader objDataReader;
        private DataSet ds;
        private SqlDataAdapter objDataAdapter;
        /// <summary>
        /// Read once per instance from the SqlConnectString environment variable; the built-in
        /// string is used only when that variable is unset.
        /// </summary>
        private string SqlConnectString = Environment.GetEnvironmentVariable("SqlConnectString") ?? "server=db-server.example;Database=docstore;User id=YOUR_DB_USER;Password=YOUR_DB_PASSWORD";

        public DBConnect()
        {  // constructor
            myConnectionSql = new SqlConnection(SqlConnectString);
            // Every method assumes this open connection; a failure to connect throws out of the
            // constructor.
            myConnectionSql.Open();
        }


        public DataSet GetDataSet(string SqlSelect)
        {         
                objDataAdapter = new SqlDataAdapter(SqlSelect,myConnectionSql);
                DataSet myDataSet = new DataSet();
                objDataAdapter.Fill(myDataSet);
                // Keeping the set here is what GetRows and GetField read later.
                ds = myDataSet;
                return myDataSet; 
        }

        public DataSet GetDataSet(string SqlSelect, out int theRecordCount)
        {
            objDataAdapter = new SqlDataAdapter(SqlSelect, myConnectionSql);
            DataSet myDataSet = new DataSet();
            objDataAdapter.Fill(myDataSet);
            ds = myDataSet;
            // Counts only the first table; a statement with no result set leaves Tables empty and
            // this index throws.
            theRecordCount = ds.Tables[0].Rows.Count;
            return myDataSet;
        }

        public DataSet GetDataSet(string SqlSelect, out int theRecordCount,out string theErrorMessage)
        {
             try {
                    objDataAdapter = new SqlDataAdapter(SqlSelect, myConnectionSql);
                    DataSet myDataSet = new DataSet();
                    objDataAdapter.Fill(myDataSet);
                    ds = myDataSet;
                    theRecordCount = ds.Tables[0].Rows.Count;
                    theErrorMessage = "";
                    return myDataSet;
            }
            catch (Exception Ex)
            {
                // Any failure, including the no-table case, comes back as a null set, a zero count
                // and the exception message; success gives an empty message.
                theRecordCount = 0;
                theErrorMessage = Ex.Message;
                return  null;
            }
           
        }

        public SqlDataReader GetDataReader(string SqlSelect )
        {
                
                objCmd = new SqlCommand(SqlSelect,myConnectionSql);
                // The open reader occupies the shared connection, so it must be closed before
                // other commands run on this instance, unless the connection string enables
                // multiple active result sets.
                return objCmd.ExecuteReader();
        }

        public int DoUpdate(string SqlManipulate)
        {
                // Things we execute that effect change on enterprise database //
                objCmd = new SqlCommand(SqlManipulate,myConnectionSql);
                try
                {
                    return objCmd.ExecuteNonQuery();  // returns # of affected rows
                }
                catch (Exception) // Problem committing...
                {
                    // ExecuteNonQuery also returns -1 for statements that count no rows, so -1
                    // alone does not prove an exception.
                    return -1;
                }
            

        }
        public int DoUpdateUsingCmdObj(SqlCommand theCommandObject)
        {
                try
                {
                    // Replaces any connection already set on the command so it runs on this
                    // instance's connection.
                    theCommandObject.Connection = myConnectionSql;
                    return theCommandObject.ExecuteNonQuery();  // returns # of affected rows
                }
                catch (Exception) // Problem committing...
                {
                    return -1;
                }
          
        }

        public DataSet GetDataSetUsingCmdObj(SqlCommand theCommand )
        {
                theCommand.Connection = myConnectionSql;
                objDataAdapter = new SqlDataAdapter(theCommand);
                DataSet myDataSet = new DataSet();
                objDataAdapter.Fill(myDataSet);
                ds = myDataSet;
                return myDataSet;  
        }

        public DataRow GetRow(DataSet theDataSet, int theRow)
        {
                DataTable theTable;
                DataRow theRecord;
                theTable = theDataSet.Tables[0];
                // Throws if theRow is outside 0 to Count - 1 of theDataSet's first table.
                theRecord = theTable.Rows[theRow];

                return theRecord;
        }

        public Array GetRows(string theCondition)
        {
                DataRow[] theRows;
                DataTable theTable;
                theTable = ds.Tables[0];
                // The condition is a DataColumn filter expression such as "Id > 5", not SQL; no
                // match gives an empty array.
                theRows = theTable.Select(theCondition);

                return theRows;
        }

        public Object GetField(string theFieldName, int theRow)
        {
                DataTable theTable;
                DataRow theRecord;

                theTable = ds.Tables[0];
                // Throws if theRow is outside 0 to Count - 1.
                theRecord = theTable.Rows[theRow];

                return theRecord[theFieldName];
        }
        public void  CommitDataSet(DataSet theDataSet)
        {
            
            // The builder attaches to the last adapter and generates insert, update and delete
            // commands from its select, which needs a key column for updates and deletes.
            new SqlCommandBuilder(objDataAdapter);
            objDataAdapter.Update(theDataSet);

        }

        public Object ExecuteScalarFunction(SqlCommand theCommand)
        {
                theCommand.Connection = myConnectionSql;
                // Returns the first column of the first row, or null when no rows come back.
                return theCommand.ExecuteScalar();
        }

    
        public SqlConnection GetConnection()
        {

                // Callers share this connection, so closing it affects every later call on the
                // instance.
                return myConnectionSql;
        }

        public void CloseConnection()
        {
                myConnectionSql.Close();
        }
    
        public void ResetConnection() 
        {
                myConnectionSql.Close();
                // Closing an already closed connection does not throw, so this leaves the
                // connection open from any prior state.
                myConnectionSql.Open();
        }

        ~DBConnect()
        {
        }


    }
}
