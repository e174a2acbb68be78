/*
 * Exercises SetSMTPFormat through xUnit, with one instance built from a name pattern and another
 * from a lookup table, each converting ';'-separated directory-style names into SMTP addresses.
 * Other tests check that input passes through unchanged when conversion is off or the input is
 * already an address. The last test attaches an in-memory log4net appender to the class's assembly
 * repository, so it can assert that a failing entry is logged as an error and dropped while later
 * entries still convert.
 */
using System.Collections.Generic;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;
namespace CheckLDAP.Tests
{
    public class SetSMTPFormatTests
    {
        private static Dictionary<string, string> Table()
        {
            return new Dictionary<string, string>
            {
                { "CN=Jane Doe/O=Org", "jane@example.com" },
                { "CN=John Smith/O=Org", "john@example.com" }
            };
        }

        [Fact]
        public void PatternConversion()
        {
            SetSMTPFormat objFormat = new SetSMTPFormat("firstname.lastname@domainname", "example.com", true);
            Assert.Equal("Jane.Doe@example.com;John.Smith@example.com",
                objFormat.checkLDAPAddress("CN=Jane Doe/O=Org;CN=John Smith/OU=Sales/O=Org"));
            // Expects '_' to work as the word separator and the text after '%' or '@' to have no
            // effect on the result.
            Assert.Equal("Jane.Doe@example.com", objFormat.checkLDAPAddress("Jane_Doe/Org%Dom@host"));
            Assert.Equal("Jane.Doe@example.com", objFormat.checkLDAPAddress("cn=Jane Doe/o=Org"));
            // Component order is not fixed: the CN part is expected to be found even when OU comes
            // first.
            Assert.Equal("Jane.Doe@example.com", objFormat.checkLDAPAddress("OU=Sales/CN=Jane Doe/O=Org"));
            Assert.Equal("Jane.Doe@example.com", objFormat.checkLDAPAddress("CN=Jane Doe"));
        }

        [Theory]
        [InlineData("firstname@domainname", "Jane@example.com")]
        [InlineData("lastname@domainname", "Doe@example.com")]
        [InlineData("FI.lastname@domainname", "J.Doe@example.com")]
        [InlineData("FIlastname@domainname", "JDoe@example.com")]
        [InlineData("LI.firstname@domainname", "D.Jane@example.com")]
        [InlineData("firstname.LI@domainname", "Jane.D@example.com")]
        [InlineData("firstnameLI@domainname", "JaneD@example.com")]
        [InlineData("lastname.FI@domainname", "Doe.J@example.com")]
        [InlineData("firstname.lastname@domainname", "Jane.Doe@example.com")]
        [InlineData("firstnamelastname@domainname", "JaneDoe@example.com")]
        [InlineData("lastname.firstname@domainname", "Doe.Jane@example.com")]
        public void SetSMTPAddressForEachPattern(string p_strFormat, string p_strExpected)
        {
            // 'Jane Van Doe' has a middle word that appears in no expected result, so only the
            // first and last words feed the patterns.
            Assert.Equal(p_strExpected, new SetSMTPFormat(p_strFormat, "example.com", true).SetSMTPAddress("Jane Van Doe"));
        }

        [Fact]
        public void TableConversion()
        {
            SetSMTPFormat objFormat = new SetSMTPFormat(Table(), true);
            Assert.Equal("jane@example.com;john@example.com", objFormat.checkLDAPAddress("CN=Jane Doe/O=Org;CN=John Smith/O=Org"));
            Assert.Equal("jane@example.com", objFormat.checkLDAPAddress("cn=jane doe/o=org@host"));
            Assert.Equal("john@example.com", objFormat.checkLDAPAddress("John Smith/Org"));
            // If any entry has no table match, the whole input is expected back unchanged,
            // including entries that would have matched.
            Assert.Equal("CN=Jane Doe/O=Org;CN=Nobody/O=Org", objFormat.checkLDAPAddress("CN=Jane Doe/O=Org;CN=Nobody/O=Org"));
            Assert.Equal("Nobody/Org;John Smith/Org", objFormat.checkLDAPAddress("Nobody/Org;John Smith/Org"));
            Assert.Equal("CN=Nobody/O=Org", objFormat.getSMTPAddress("CN=Nobody/O=Org"));
        }

        [Fact]
        public void PassThrough()
        {
            // With the flag false, or with the parameterless constructor, the names are returned
            // exactly as given.
            Assert.Equal("CN=Jane Doe/O=Org", new SetSMTPFormat(Table(), false).checkLDAPAddress("CN=Jane Doe/O=Org"));
            Assert.Equal("CN=Jane Doe/O=Org", new SetSMTPFormat().checkLDAPAddress("CN=Jane Doe/O=Org"));
            SetSMTPFormat objFormat = new SetSMTPFormat("firstname.lastname@domainname", "example.com", true);
            // Angle brackets around a ready address are stripped instead of treating it as a name.
            Assert.Equal("jane@example.com", objFormat.checkLDAPAddress("<jane@example.com>"));
            Assert.Equal("", objFormat.checkLDAPAddress(""));
        }

        [Fact]
        public void FailingEntryIsLoggedAndSkipped()
        {
            MemoryAppender objAppender = new MemoryAppender();
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(SetSMTPFormat).Assembly), objAppender);
            SetSMTPFormat objFormat = new SetSMTPFormat("LI.firstname@domainname", "example.com", true);
            // 'CN=Jane_' cannot be converted and is skipped, while 'John Smith' under LI.firstname
            // becomes 'S.John'.
            Assert.Equal("S.John@example.com", objFormat.checkLDAPAddress("CN=Jane_/O=Org;CN=John Smith/O=Org"));
            Assert.Contains(objAppender.GetEvents(), e => e.Level == Level.Error && e.RenderedMessage.StartsWith("checkLDAPAddress ->"));
        }
    }
}
