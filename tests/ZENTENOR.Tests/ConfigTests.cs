/*
 * Checks that settings saved by ConfigReader load back unchanged, including values that hold
 * XML-special characters. It also checks that CryptoHelper's Decrypt undoes Encypt, and that an
 * empty string encrypts to an empty string.
 */
using System.IO;
using Xunit;

namespace ZENTENOR.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SaveWritesWhatLoadReadsBack()
        {
            // The test works on a temporary copy, so Save never overwrites the shipped
            // settings.xml that every other test loads.
            string file = Path.GetTempFileName();
            File.Copy(Path.Combine(TestDatabase.BinDir, "settings.xml"), file, true);
            ConfigReader cfg = ConfigReader.Instance;
            cfg.Load(file);
            cfg.Database.DBName = "other.db";
            cfg.Twitter.ConsumerKey = "key";
            cfg.Twitter.AccessToken = "a&b";
            cfg.Database.Password = "p&ss<w>rd";
            cfg.Save();

            // Replacing Database with a blank object means the assertions below pass only if Load
            // really reads the values back from the file.
            cfg.Database = new Configuration.Database();
            cfg.Load(file);

            Assert.Equal("other.db", cfg.Database.DBName);
            // DBServer was never set, so "localhost" must survive the Save from the copied file.
            Assert.Equal("localhost", cfg.Database.DBServer);
            Assert.Equal("key", cfg.Twitter.ConsumerKey);
            Assert.Equal("a&b", cfg.Twitter.AccessToken);
            Assert.Equal("p&ss<w>rd", cfg.Database.Password);
            Assert.Contains("Database=other.db;", cfg.Database.ConnectionString);
        }

        [Fact]
        public void DecryptGivesBackWhatEncyptHid()
        {
            string secret = CryptoHelper.Instance.Encypt("Pässwörd 123");

            Assert.NotEqual("Pässwörd 123", secret);
            Assert.Equal("Pässwörd 123", CryptoHelper.Instance.Decrypt(secret));
            Assert.Equal(string.Empty, CryptoHelper.Instance.Encypt(string.Empty));
        }
    }
}
