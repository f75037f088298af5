/*
 * Creates a docs table, inserts three titled rows through parameterized commands, then reads them
 * back in id order and prints each row's id, title and page count before closing the shared
 * connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Utilities;

DBConnect objDB = new DBConnect();
objDB.DoUpdate("create table docs (id integer primary key, title text, pages integer)");
string[] theTitles = { "Manual", "Report", "Letter" };
for (int i = 0; i < theTitles.Length; i++)
{
    SqlCommand objCmd = new SqlCommand("insert into docs (id, title, pages) values (@id, @title, @pages)");
    objCmd.Parameters.AddWithValue("@id", i + 1);
    objCmd.Parameters.AddWithValue("@title", theTitles[i]);
    // Pages grow with position, so Manual, Report and Letter get 10, 20 and 30.
    objCmd.Parameters.AddWithValue("@pages", (i + 1) * 10);
    objDB.DoUpdateUsingCmdObj(objCmd);
}
DataSet myDataSet = objDB.GetDataSet("select * from docs order by id");
foreach (DataRow theRecord in myDataSet.Tables[0].Rows)
    Console.WriteLine($"{theRecord["id"]} {theRecord["title"]} {theRecord["pages"]}");
objDB.CloseConnection();
