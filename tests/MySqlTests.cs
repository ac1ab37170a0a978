/*
 * Exercises the MySQL account calls by acting as the administrator, then checks each outcome with
 * direct connections. CanUse tries to log in as a customer whose user name and database name are
 * the same. DatabaseExists asks information_schema whether the schema is still there.
 */
using MySql.Data.MySqlClient;
using Xunit;

namespace SafeHost.Tests
{
    // MySQL databases against the MariaDB server that run.sh starts, with the administrator account it makes.
    public class MySqlTests
    {
        private const string Admin = "safehost_admin";
        private const string AdminPassword = "safehost-admin-pass";
        private readonly DataBase db = new DataBase();

        private static bool CanUse(string user, string password)
        {
            // Pooling is off, so every check opens a fresh session, and a revoked or dropped
            // account fails at once instead of reusing an open connection.
            using (MySqlConnection conn = new MySqlConnection("Server=localhost;Pooling=false;User ID=" + user + ";Password=" + password + ";Database=" + user))
            {
                try
                {
                    conn.Open();
                    return true;
                }
                catch (MySqlException)
                {
                    // Only MySqlException counts as a refusal; any other exception still fails the
                    // test.
                    return false;
                }
            }
        }

        private static bool DatabaseExists(string name)
        {
            using (MySqlConnection conn = new MySqlConnection("Server=localhost;Pooling=false;User ID=" + Admin + ";Password=" + AdminPassword))
            using (MySqlCommand cmd = new MySqlCommand("select count(*) from information_schema.schemata where schema_name = @name", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@name", name);
                return System.Convert.ToInt32(cmd.ExecuteScalar()) == 1;
            }
        }

        [Fact]
        public void ConnectionMySQLChecksThePassword()
        {
            Assert.True(db.ConnectionMySQL(Admin, AdminPassword, 3306));
            Assert.False(db.ConnectionMySQL(Admin, "wrong", 3306));
        }

        [Fact]
        public void WrongAdministratorPasswordAnswersFalse()
        {
            Assert.False(db.MYSQLCreate(Admin, "wrong", "sh_never", "customer-pw"));
            Assert.False(db.MYSQLRights(Admin, "wrong", "sh_never", "customer-pw", true));
            Assert.False(db.MYSQLDel(Admin, "wrong", "sh_never"));
        }

        [Fact]
        public void CustomerDatabaseLifecycle()
        {
            // A suffix of ten random lowercase letters keeps the database and account name unique
            // for this run.
            string name = "sh_" + db.RandomStr(10);
            Assert.True(db.MYSQLCreate(Admin, AdminPassword, name, "customer-pw"));
            Assert.True(CanUse(name, "customer-pw"));
            Assert.False(db.MYSQLCreate(Admin, AdminPassword, name, "customer-pw"));

            // The last argument grants rights when true and takes them away when false, and each
            // state is confirmed by a real login.
            Assert.True(db.MYSQLRights(Admin, AdminPassword, name, "customer-pw", false));
            Assert.False(CanUse(name, "customer-pw"));
            Assert.True(db.MYSQLRights(Admin, AdminPassword, name, "customer-pw", true));
            Assert.True(CanUse(name, "customer-pw"));

            // Deleting removes both the customer account and its database.
            Assert.True(db.MYSQLDel(Admin, AdminPassword, name));
            Assert.False(CanUse(name, "customer-pw"));
            Assert.False(DatabaseExists(name));
        }
    }
}
