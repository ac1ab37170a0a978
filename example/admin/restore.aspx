<%@ Page Language="C#" %>
<%@ Assembly Name="System.EnterpriseServices" %>
<%@ Import Namespace="System.IO" %>
<script runat="server">
    // Makes a backup of a small customer database, restores it into the site's data folder,
    // then shows the first page of its rows, as the control panel's pages use SafeHost.DataBase.
    private const string Jet = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=";

    protected void Page_Load(object sender, EventArgs e)
    {
        SafeHost.DataBase db = new SafeHost.DataBase();
        string work = Path.GetTempFileName();
        db.ConnectionString = Jet + work;
        db.Update("create table customers (id integer primary key, name text, email text)");
        db.Update("insert into customers (name, email) values ('Ann Lee', 'ann@example.com')");
        db.Update("insert into customers (name, email) values ('Bo Chen', 'bo@example.com')");
        db.Update("insert into customers (name, email) values ('Cy Diaz', 'cy@example.com')");
        string backupFolder = Path.GetDirectoryName(work);
        db.BackUpAccess(work, "sample", backupFolder);
        File.Delete(work);

        Restored.Text = db.RestoreAccess("sample", Path.Combine(backupFolder, "sample.mdb")) ? "Restored data/sample.mdb" : "Restore failed";
        db.ConnectionString = Jet + Server.MapPath("../data/sample.mdb");
        Rows.DataSource = db.GetRows("select * from customers", 1, 2);
        Rows.DataBind();
    }
</script>
<html>
<body>
    <p><asp:Label ID="Restored" runat="server" /></p>
    <asp:GridView ID="Rows" runat="server" />
</body>
</html>
