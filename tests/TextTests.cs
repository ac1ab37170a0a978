/*
 * Checks the DataBase text helpers against exact expected strings: MD5 password hashing, building
 * SQL value lists, stripping characters from input, DES round trips and random names.
 */
using Xunit;

namespace SafeHost.Tests
{
    // Password hash, SQL pieces and input cleaning, DES, random strings.
    public class TextTests
    {
        private readonly DataBase db = new DataBase();

        [Fact]
        public void EncryptHashesTheScrambledText()
        {
            // "abc" scrambles to "cba", then its character codes and a trailing 0 follow: MD5 of "cba9998970".
            Assert.Equal("25CA41B6ABFC37BF8D9BC75040F9582C", db.Encrypt("abc"));
        }

        [Fact]
        public void InsertStringQuotesAllButTheFlaggedValues()
        {
            // Indexes in the second array mark values written bare. All other values are
            // single-quoted, with inner quotes doubled. Without the array every value is quoted,
            // and an index past the last value gives the text "insertargserror" instead of SQL.
            Assert.Equal("1,'Ann',2", db.InsertString(new[] { "1", "Ann", "2" }, new[] { 0, 2 }));
            Assert.Equal("'1','Ann'", db.InsertString(new[] { "1", "Ann" }));
            Assert.Equal("insertargserror", db.InsertString(new[] { "1" }, new[] { 0, 1 }));
            Assert.Equal("1,'O''Brien','it''s'", db.InsertString(new[] { "1", "O'Brien", "it's" }, new[] { 0 }));
            Assert.Equal("'O''Brien','it''s'", db.InsertString(new[] { "O'Brien", "it's" }));
        }

        [Fact]
        public void UpdateStringPairsFieldsWithValues()
        {
            Assert.Equal("id=1,name='Ann'", db.UpdateString(new[] { "id", "name" }, new[] { "1", "Ann" }, new[] { 0 }));
            Assert.Equal("id='1',name='Ann'", db.UpdateString(new[] { "id", "name" }, new[] { "1", "Ann" }));
            // Field and value counts must match, or the result is "updatelengtherror". An index
            // past the last pair gives "updateargserror".
            Assert.Equal("updatelengtherror", db.UpdateString(new[] { "id", "name" }, new[] { "1" }, new int[0]));
            Assert.Equal("updatelengtherror", db.UpdateString(new[] { "id" }, new[] { "1", "Ann" }));
            Assert.Equal("updateargserror", db.UpdateString(new[] { "id" }, new[] { "1" }, new[] { 0, 1 }));
            Assert.Equal("name='O''Brien',note='it''s'", db.UpdateString(new[] { "name", "note" }, new[] { "O'Brien", "it's" }, new int[0]));
            Assert.Equal("name='O''Brien',note='it''s'", db.UpdateString(new[] { "name", "note" }, new[] { "O'Brien", "it's" }));
        }

        [Fact]
        public void FilterStrAndIsExist()
        {
            // Surrounding spaces, quotes, equals signs and semicolons are removed, so " admin' or
            // 1=1; " becomes "admin or 11".
            Assert.Equal("admin or 11", db.FilterStr(" admin' or 1=1; "));
            Assert.True(db.IsExist(2, new[] { 1, 2 }));
            Assert.False(db.IsExist(3, new[] { 1, 2 }));
            Assert.True(db.IsExist("b", new[] { "a", "b" }));
            Assert.False(db.IsExist("c", new[] { "a", "b" }));
        }

        [Fact]
        public void DesRoundTripsWithTheSameKey()
        {
            string secret = db.EncryptDES("p@ss word", "longer-than-8");
            Assert.NotEqual("p@ss word", secret);
            Assert.Equal("p@ss word", db.DecryptDES(secret, "longer-than-8"));
            // With the five-character key "short", the text comes back unchanged instead of
            // encrypted. Likewise, text that is not valid Base64 comes back unchanged from
            // DecryptDES.
            Assert.Equal("p@ss word", db.EncryptDES("p@ss word", "short"));
            Assert.Equal("not base64!", db.DecryptDES("not base64!", "longer-than-8"));
        }

        [Fact]
        public void RandomStrGivesLowercaseLettersUpTo26()
        {
            Assert.Matches("^[a-z]{26}$", db.RandomStr(26));
            // Lengths above 26 answer the text "error" rather than a random string.
            Assert.Equal("error", db.RandomStr(27));
        }
    }
}
