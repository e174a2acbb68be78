using System;
using System.Reflection;
using log4net;
using log4net.Config;
namespace CheckLDAP
{
    public class Program
    {
        /// <summary>
        /// Converts a ';'-separated list of directory-style names with a pattern and a domain,
        /// and prints the SMTP addresses. Errors are logged to the console through log4net.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: dotnet run --project example -- <pattern> <domain> <names>");
                return;
            }
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
            SetSMTPFormat objSMTPFormat = new SetSMTPFormat(args[0], args[1], true);
            Console.WriteLine(objSMTPFormat.checkLDAPAddress(args[2]));
        }
    }
}
