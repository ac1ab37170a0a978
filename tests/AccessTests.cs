/*
 * Runs the DataBase query, paging, change, batch insert and login calls against a temporary
 * database file, and checks each result against rows the test itself put there. xUnit builds a new
 * instance for every test, so each test gets its own file holding the same five users, and Dispose
 * deletes that file afterwards.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace SafeHost.Tests
{
    // Access data on a database file made here (an empty file is an empty SQLite database
    // for the OLE DB stand-in), filled through the library itself.
    public class AccessTests : IDisposable
    {
        private readonly string file = Path.GetTempFileName();
        private readonly DataBase db = new DataBase();

        public AccessTests()
        {
            db.ConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + file;
            db.Update("create table users (id integer, name text, pwd text)");
            // Users get ids 1 to 5 in array order, and each password is the lowercased name plus
            // "-pw", so Cy has id 3 and the password cy-pw.
            string[] names = { "Ann", "Bo", "Cy", "Di", "Ed" };
            for (int i = 0; i < names.Length; i++)
                Assert.True(db.Add("insert into users values (" + (i + 1) + ", '" + names[i] + "', '" + names[i].ToLower() + "-pw')"));
        }

        public void Dispose()
        {
            File.Delete(file);
        }

        [Fact]
        public void ReadsRowsAndCells()
        {
            DataSet ds = db.GetDataSet("select name from users order by id");
            Assert.Equal(5, ds.Tables[0].Rows.Count);
            Assert.Equal("Bo", db.GetColumn(ds, 1, 0));
            // Row index 5 is past the last of five rows, and GetColumn answers an empty string
            // there instead of throwing.
            Assert.Equal(string.Empty, db.GetColumn(ds, 5, 0));
            Assert.Null(db.ReadData("select * from missing_table"));
        }

        [Fact]
        public void GetRowsGivesOnePage()
        {
            // A single Ed row fits a third page of two rows: ordered by id, the five rows fill
            // pages Ann and Bo, then Cy and Di, then Ed alone.
            DataSet page = db.GetRows("select name from users order by id", 3, 2);
            Assert.Single(page.Tables[0].Rows);
            Assert.Equal("Ed", db.GetColumn(page, 0, 0));
        }

        [Fact]
        public void ChangesRows()
        {
            Assert.True(db.Update("update users set pwd = 'new' where name = 'Ann'"));
            Assert.Equal("new", db.GetColumn(db.GetDataSet("select pwd from users where name = 'Ann'"), 0, 0));
            // Each call reports errors its own way: Add answers false, Update throws, and Delete
            // answers "fail" when nothing matched or an error text naming the table.
            Assert.False(db.Add("insert into missing_table values (1)"));
            Assert.ThrowsAny<Exception>(() => db.Update("update missing_table set a = 1"));
            Assert.Equal("success", db.Delete("delete from users where name = 'Bo'"));
            Assert.Equal("fail", db.Delete("delete from users where name = 'Bo'"));
            Assert.Contains("missing_table", db.Delete("delete from missing_table"));
        }

        [Fact]
        public void InsertBatchAddsTheRowsToTheLastQuerysTable()
        {
            DataSet data = new DataSet();
            data.Tables.Add().Columns.Add("id");
            data.Tables[0].Columns.Add("name");
            data.Tables[0].Rows.Add("6", "Fy");
            // InsertBatch writes into the table of the latest GetDataSet query, so this select
            // must run first.
            db.GetDataSet("select * from users");
            Assert.True(db.InsertBatch(new DataSet(), data) >= 0);
            Assert.Equal("Fy", db.GetColumn(db.GetDataSet("select name from users where id = 6"), 0, 0));
        }

        [Fact]
        public void InsertBatchAnswersErrors()
        {
            DataSet data = new DataSet();
            data.Tables.Add().Columns.Add("id");
            data.Tables[0].Rows.Add("not a number");
            db.GetDataSet("select * from users");
            // -1 means a value could not be stored in its column, and -2 means the latest query
            // itself failed, here on a missing table.
            Assert.Equal(-1, db.InsertBatch(new DataSet(), data));
            db.GetDataSet("select * from missing_table");
            Assert.Equal(-2, db.InsertBatch(new DataSet(), data));
        }

        [Fact]
        public void LoginMatchesEveryGivenValue()
        {
            Assert.True(db.Login("select name, pwd from users", new[] { "Cy", "cy-pw" }));
            Assert.False(db.Login("select name, pwd from users", new[] { "Cy", "bo-pw" }));
        }

        [Fact]
        public void NoSqlServerAnswersHere()
        {
            Assert.False(db.ConnectionMSSQL("sa", "secret"));
        }
    }
}
