/*
 * Tests for the DBConnect helper, run with xUnit. Most tests build a fresh, named three-row table
 * through NewTable. Rows hold ids 1 to 3, titles doc1 to doc3 and pages 10, 20 and 30. The tests
 * then check queries, updates, error results and write-back against those known values.
 */
using System;
using System.Data;
using System.Linq;
using System.Data.SqlClient;
using Utilities;
using Xunit;

public class DBConnectTests
{
    // A new table of the given name with three rows, put in through parameters.
    static DBConnect NewTable(string theTable)
    {
        DBConnect objDB = new DBConnect();
        objDB.DoUpdate($"create table {theTable} (id integer primary key, title text, pages integer)");
        for (int i = 1; i <= 3; i++)
        {
            SqlCommand objCmd = new SqlCommand($"insert into {theTable} values (@id, @title, @pages)");
            objCmd.Parameters.AddWithValue("@id", i);
            objCmd.Parameters.AddWithValue("@title", "doc" + i);
            objCmd.Parameters.AddWithValue("@pages", i * 10);
            // Each insert must report exactly one affected row, so a failed insert stops the test
            // here.
            Assert.Equal(1, objDB.DoUpdateUsingCmdObj(objCmd));
        }
        return objDB;
    }

    [Fact]
    public void ConnectionOpensClosesAndResets()
    {
        DBConnect objDB = new DBConnect();
        Assert.Equal(ConnectionState.Open, objDB.GetConnection().State);
        objDB.CloseConnection();
        Assert.Equal(ConnectionState.Closed, objDB.GetConnection().State);
        objDB.ResetConnection();
        // The query after ResetConnection checks that the connection works again once it was
        // closed; the union yields two rows.
        Assert.Equal(2, objDB.GetDataSet("select 1 union select 2").Tables[0].Rows.Count);
    }

    [Fact]
    public void GetDataSetReturnsRowsAndCount()
    {
        DBConnect objDB = NewTable("sets");
        Assert.Equal("doc2", objDB.GetDataSet("select * from sets order by id").Tables[0].Rows[1]["title"]);
        objDB.GetDataSet("select * from sets", out int theCount);
        Assert.Equal(3, theCount);
        // Only pages 20 and 30 pass the filter, so two rows are expected, with an empty message on
        // success.
        DataSet myDataSet = objDB.GetDataSet("select * from sets where pages > 10", out theCount, out string theMessage);
        Assert.Equal((2, ""), (myDataSet.Tables[0].Rows.Count, theMessage));
    }

    [Fact]
    public void BadStatementGivesNullAndMessageOrMinusOne()
    {
        DBConnect objDB = new DBConnect();
        // A query on a missing table is expected to give null, a zero count and a message naming
        // the table.
        Assert.Null(objDB.GetDataSet("select * from missing", out int theCount, out string theMessage));
        Assert.Equal(0, theCount);
        Assert.Contains("missing", theMessage);
        Assert.Equal(-1, objDB.DoUpdate("update missing set x = 1"));
    }

    [Fact]
    public void ReadsTheLastResult()
    {
        DBConnect objDB = NewTable("reads");
        DataSet first = objDB.GetDataSet("select * from reads order by id");
        objDB.GetDataSet("select * from reads order by id desc");
        // GetRow reads the data set passed in, so it still sees ascending order even though a
        // descending query ran after it.
        Assert.Equal("doc1", objDB.GetRow(first, 0)["title"]);
        Assert.Equal(2, objDB.GetRows("pages >= 20").Length);
        // GetField reads the last result, which is in descending order, so row 2 is id 1 with 10
        // pages, read as a long.
        Assert.Equal(10L, objDB.GetField("pages", 2));
    }

    [Fact]
    public void GetDataReaderStreamsRows()
    {
        DBConnect objDB = NewTable("streams");
        using SqlDataReader objReader = objDB.GetDataReader("select title from streams order by id");
        // Two reads move the reader to the second row, doc2.
        Assert.True(objReader.Read() && objReader.Read());
        Assert.Equal("doc2", objReader.GetString(0));
    }

    [Fact]
    public void DoUpdateReturnsRowsAffected()
    {
        DBConnect objDB = NewTable("updates");
        // Only ids 2 and 3 match, so two rows change.
        Assert.Equal(2, objDB.DoUpdate("update updates set pages = 0 where id > 1"));
        Assert.Equal(2, objDB.GetDataSet("select * from updates where pages = 0").Tables[0].Rows.Count);
    }

    [Fact]
    public void CommandObjectsCarryParameters()
    {
        DBConnect objDB = NewTable("commands");
        SqlCommand objCmd = new SqlCommand("select * from commands where pages > @pages");
        objCmd.Parameters.AddWithValue("@pages", 10);
        Assert.Equal(2, objDB.GetDataSetUsingCmdObj(objCmd).Tables[0].Rows.Count);
        objCmd = new SqlCommand("select title from commands where id = @id");
        objCmd.Parameters.AddWithValue("@id", 3);
        // The scalar call is expected to give the first column of the one matching row.
        Assert.Equal("doc3", objDB.ExecuteScalarFunction(objCmd));
    }

    [Fact]
    public void CommitDataSetWritesChangesBack()
    {
        DBConnect objDB = NewTable("commits");
        SqlCommand objCmd = new SqlCommand("select * from commits where pages > @pages");
        objCmd.Parameters.AddWithValue("@pages", 0);
        // The same edits run twice, once through a plain query and once through a parameterized
        // command, to check that both kinds of data set can be written back.
        foreach (Func<DataSet> theQuery in new Func<DataSet>[] { () => objDB.GetDataSet("select * from commits"), () => objDB.GetDataSetUsingCmdObj(objCmd) })
        {
            DataSet myDataSet = theQuery();
            DataTable theTable = myDataSet.Tables[0];
            theTable.Rows[0]["title"] += "!";
            theTable.Rows[1].Delete();
            theTable.Rows.Add(null, "added", 40);
            objDB.CommitDataSet(myDataSet);
        }
        DataSet theResult = objDB.GetDataSet("select title from commits order by id");
        // Two passes give "!" twice to the first row. They delete the second row each time,
        // removing doc2 and then doc3, and add two rows titled "added".
        Assert.Equal("doc1!! added added", string.Join(" ", theResult.Tables[0].AsEnumerable().Select(r => r[0])));
    }
}
