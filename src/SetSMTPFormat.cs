/*
 * Turns a semicolon-separated list of hierarchical directory names into SMTP addresses, or leaves
 * the input alone when it already reads as an ordinary address. checkLDAPAddress cleans the input,
 * splits it on ';', and handles each entry in one of two ways. When a format or domain was given,
 * it builds an address from the name through SetSMTPAddress; otherwise it looks the entry up in a
 * case-insensitive table through getSMTPAddress. The constructor used decides which path runs,
 * since these settings are private and only the constructors assign them. Converted entries are
 * joined with ';', several failures give back the untouched input instead, and every instance logs
 * through one static logger that the static constructor creates.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using log4net;
using System.Collections;
namespace CheckLDAP
{
    public class SetSMTPFormat
    {
        /// <summary>
        /// Shared by every instance and assigned by the static constructor, so it is already set
        /// when any member of the class runs.
        /// </summary>
        public static ILog m_objLogFile;
        /// <summary>
        /// Compared exactly, including case, against the switch labels in SetSMTPAddress. If either
        /// this or the domain is non-null, addresses are built from names instead of being looked
        /// up in the table.
        /// </summary>
        private string m_strSMTPFormat;
        private string m_strSMTPDomainName;
        /// <summary>
        /// When false, checkLDAPAddress returns its input untouched.
        /// </summary>
        private bool m_bLDAPCheck;
        private string m_strCSVFilePath;
        /// <summary>
        /// Maps directory-style names to SMTP addresses, ignoring case. It is read only when both
        /// the format and the domain are null.
        /// </summary>
        private Dictionary<string, string> m_objDictionary;
        /// <summary>
        /// Never sets the check flag, so it stays false and checkLDAPAddress on such an instance
        /// hands back every input as it came.
        /// </summary>
        public SetSMTPFormat()
        {
            m_strSMTPFormat = null;
            m_strSMTPDomainName = null;
            m_strCSVFilePath = null;
            m_objDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
        public SetSMTPFormat(Dictionary<string, string> p_objDictionary, bool LDAPCheck)
        {
            m_strSMTPFormat = null;
            m_strSMTPDomainName = null;
            m_strCSVFilePath = null;
            m_bLDAPCheck = LDAPCheck;
            // Copies the caller's table with a case-insensitive comparer, so later changes to
            // p_objDictionary are not seen. Keys that differ only in case make this copy throw
            // ArgumentException.
            m_objDictionary = new Dictionary<string, string>(p_objDictionary, StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// When either argument is non-null, every name is built by SetSMTPAddress and the table,
        /// which starts empty here, is never read.
        /// </summary>
        public SetSMTPFormat(string p_SMTPFormat, string p_DomainName, bool LDAPCheck)
        {
            m_strCSVFilePath = null;
            m_strSMTPFormat = p_SMTPFormat;
            m_objDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            m_strSMTPDomainName = p_DomainName;
            m_bLDAPCheck = LDAPCheck;
        }
        /// <summary>
        /// Returns the converted entries joined by ';'. The input comes back unchanged when
        /// checking is off, when it is null or empty, or when it already reads as a plain address.
        /// Some failed lookups return the original p_emailAddress with its brackets and spaces,
        /// dropping entries already converted.
        /// </summary>
        public string checkLDAPAddress(string p_emailAddress)
        {
            var str_LDAPAddress = "";
            string[] ListOfAddress = null;
            try
            {
                if (m_bLDAPCheck == false)
                    return p_emailAddress;

                if (string.IsNullOrEmpty(p_emailAddress))
                {
                    return p_emailAddress;
                }

                string emailAddress = p_emailAddress;
                if (emailAddress.StartsWith("<") && emailAddress.EndsWith(">"))
                {
                    emailAddress = emailAddress.Trim('<');
                    emailAddress = emailAddress.Trim('>');
                }
                emailAddress = emailAddress.Trim();
                bool IsEmail = System.Text.RegularExpressions.Regex.IsMatch(emailAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
                if (IsEmail)
                {
                    bool slashFound = emailAddress.Contains("/") && emailAddress.Contains("%") && emailAddress.Contains("@");
                    if (!slashFound)
                        return emailAddress;
                }
                // Entries are not trimmed, so a space after a ';' stays part of the entry and of
                // any table key looked up from it.
                ListOfAddress = emailAddress.Split(new char[] { ';' });

                if (ListOfAddress != null)
                {
                    // Each entry has its own try, so an exception is logged and the loop moves on
                    // without adding anything for this entry.
                    foreach (string str in ListOfAddress)
                    {
                        try
                        {
                            if (str.ToUpper().Contains("CN="))
                            {
                                // The index comes from the upper-cased text, so "cn=" matches too;
                                // the name begins three characters after it.
                                int CNIndex = str.ToUpper().IndexOf("CN=");
                                if  (CNIndex >= 0)
                                {
                                    // With no '/' after "CN=", the name runs to the end of the entry.
                                    int index = str.IndexOf("/", CNIndex);
                                    if (index < 0)
                                        index = str.Length;
                                    // For "CN=Jane Doe/O=Acme", CNIndex is 0 and index is 11,
                                    // giving the substring from 3 with length 8, "Jane Doe".
                                    string ReplaceAddress = str.Substring(CNIndex + 3, index - CNIndex - 3);

                                    if (ReplaceAddress != "")
                                    {
                                        // Either setting alone selects building, and the table is
                                        // not consulted for this entry.
                                        if (m_strSMTPFormat != null || m_strSMTPDomainName != null)
                                        {                                            
                                            ReplaceAddress = SetSMTPAddress(ReplaceAddress);
                                            str_LDAPAddress = str_LDAPAddress + ReplaceAddress + ";";
                                        }
                                        else
                                        {
                                            // With an empty table and no format or domain, the
                                            // first named entry returns the original input.
                                            if (m_objDictionary.Count > 0)
                                            {
                                                // The lookup uses the whole entry, such as "CN=Jane
                                                // Doe/O=Acme", not the extracted name, so table keys
                                                // must be in that full form.
                                                if (m_objDictionary.ContainsKey(str))
                                                {                                                    
                                                    str_LDAPAddress = str_LDAPAddress + getSMTPAddress(str) + ";";
                                                }
                                                else
                                                {
                                                    if (str.Contains("@"))
                                                    {
                                                        // Drops everything from the last '@', so "CN=Jane
                                                        // Doe/O=Acme@Dom" is looked up as "CN=Jane
                                                        // Doe/O=Acme".
                                                        String strWithoutHost = str.Remove(str.LastIndexOf('@'));
                                                        if (m_objDictionary.ContainsKey(strWithoutHost))
                                                        {
                                                            str_LDAPAddress = str_LDAPAddress + getSMTPAddress(strWithoutHost) + ";";
                                                        }
                                                        else
                                                        {
                                                            // A miss returns the untrimmed original input and
                                                            // discards entries converted in earlier passes of
                                                            // the loop.
                                                            return p_emailAddress;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        return p_emailAddress;
                                                    }
                                                }
                                            }


                                            else
                                            {
                                                return p_emailAddress; 
                                            }

                                        }


                                    }
                                    else
                                    {
                                        // An empty name after "CN=" gives back the whole input
                                        // string, and the rest of the list is not converted.
                                        str_LDAPAddress = emailAddress;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                string str_LDAPname = null;
                                if (m_strSMTPFormat != null || m_strSMTPDomainName != null)
                                {
                                    // Without a '/', str_LDAPname stays null and nothing is added
                                    // for this entry. With one, only the text before the first '/'
                                    // is used, so "Jane Doe/Acme" gives "Jane Doe".
                                    if (str.Contains("/"))
                                        str_LDAPname = str.Substring(0, str.IndexOf('/'));
                                    if (!string.IsNullOrEmpty(str_LDAPname))
                                    {
                                        str_LDAPAddress = str_LDAPAddress + SetSMTPAddress(str_LDAPname) + ";";
                                    }
                                }
                                else if (str.Contains("/"))
                                {
                                    str_LDAPname = "CN=" + str;
                                    str_LDAPname = str_LDAPname.Replace("/", "/O=");

                                    //Checked if contains @ or % and removed data from string accordingly
                                    if (str_LDAPname.Contains("@"))
                                    {
                                        str_LDAPname = str_LDAPname.Remove(str_LDAPname.LastIndexOf('@'));
                                    }
                                 
                                    if (str_LDAPname.Contains("%"))
                                    {
                                        str_LDAPname = str_LDAPname.Remove(str_LDAPname.LastIndexOf('%'));
                                        // Underscores become spaces only when a '%' was present.
                                        str_LDAPname = str_LDAPname.Replace("_", " ");
                                    }
                                   
                                    // A miss adds nothing, and the check below then decides
                                    // whether the input is returned.
                                    if (m_objDictionary.Count > 0 && m_objDictionary.ContainsKey(str_LDAPname))
                                    {
                                        str_LDAPAddress = str_LDAPAddress + getSMTPAddress(str_LDAPname) + ";";
                                    }
                                }
                                else if (m_objDictionary.Count > 0 && m_objDictionary.ContainsKey(str))
                                {
                                    
                                    str_LDAPAddress = str_LDAPAddress + getSMTPAddress(str) + ";";
                                }

                                // When nothing has been collected yet, the whole input is given
                                // back and the rest of the list is not converted. A later entry
                                // that yields nothing adds nothing.
                                if (String.IsNullOrEmpty(str_LDAPAddress))
                                {
                                    str_LDAPAddress = str_LDAPAddress + emailAddress;
                                    break;
                                }
                            }
                        }
                        catch (Exception eL)
                        {
                            m_objLogFile.Error("checkLDAPAddress -> " + eL.Message);
                            m_objLogFile.Error("Stack Strace :: " + eL.StackTrace);
                        }



                    }
                }



                str_LDAPAddress = str_LDAPAddress.Trim(new char[] { ';' });


            }
            catch (Exception e)
            {
                // Whatever was collected before the failure is returned as it stands, without the
                // final trim.
                m_objLogFile.Error("checkLDAPAddress -> " + e.Message);
                m_objLogFile.Error("Stack Strace :: " + e.StackTrace);
            }

            return str_LDAPAddress;
        }

        public string SetSMTPAddress(string p_emailAddress)
        {
            string str_LDAPAddress = "";
            string str_LDAPfirstname = "";
            string str_LDAPlastname = "";
            string[] ListOfNameParts;

            try
            {
                // The name is trimmed once for both splits. Splitting on an empty separator array
                // splits on whitespace. An underscore split is tried only when there is no
                // whitespace. For example, "Jane_Doe" gives the parts "Jane" and "Doe".
                string str_LDAPname = p_emailAddress.Trim();
                ListOfNameParts = str_LDAPname.Split(new char[0]);

                if (ListOfNameParts.Length <= 1 && str_LDAPname.Contains("_"))
                    ListOfNameParts = str_LDAPname.Split(new char[] { '_' });

                // Repeated whitespace leaves empty middle parts, but only the first and last parts
                // are used, so "Jane  Doe" still gives "Jane" and "Doe".
                str_LDAPfirstname = ListOfNameParts[0];

                if (ListOfNameParts.Length > 1)
                    str_LDAPlastname = ListOfNameParts[ListOfNameParts.Length - 1];
                else if (!string.IsNullOrEmpty(str_LDAPfirstname))
                    str_LDAPlastname = str_LDAPfirstname;
                else
                    return p_emailAddress;


            }
            catch (Exception e)
            {
                // If p_emailAddress is null, Trim throws and is logged here. Both names stay
                // empty, so the patterns below that index [0] throw out of this method.
                m_objLogFile.Error("str_LDAPreplace -> " + e.Message);
                m_objLogFile.Error("Stack Strace :: " + e.StackTrace);
            }





            // Labels are compared ordinally, including case. A null or unmatched format falls
            // through every case, and the method returns an empty string, which checkLDAPAddress
            // still appends followed by a ';'.
            switch (m_strSMTPFormat)
            {
                //Replaces SMTP email address as firstname@domainname.com
                case "firstname@domainname":
                    str_LDAPAddress = str_LDAPAddress + str_LDAPfirstname + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as lastname@domainname.com
                case "lastname@domainname":
                    str_LDAPAddress = str_LDAPAddress + str_LDAPlastname + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as FI.lastname@domainname.com
                case "FI.lastname@domainname":
                    // Takes the first character of the first name, so "Jane Doe" gives "J.Doe@"
                    // plus the domain.
                    str_LDAPAddress = str_LDAPAddress + str_LDAPfirstname[0].ToString() + "." + str_LDAPlastname + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as FIlastname@domainname.com
                case "FIlastname@domainname":
                    str_LDAPAddress = str_LDAPAddress + str_LDAPfirstname[0].ToString() + str_LDAPlastname + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as LI.firstname@domainname.com
                case "LI.firstname@domainname":
                    // LI is the first character of the last name, so "Jane Doe" gives "D.Jane@"
                    // plus the domain.
                    str_LDAPAddress = str_LDAPAddress + str_LDAPlastname[0].ToString() + "." + str_LDAPfirstname + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as firstname.LI@domainname.com
                case "firstname.LI@domainname":
                    str_LDAPAddress = str_LDAPAddress + str_LDAPfirstname + "." + str_LDAPlastname[0].ToString() + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as firstnameLI@domainname.com
                case "firstnameLI@domainname":
                    str_LDAPAddress = str_LDAPAddress + str_LDAPfirstname + str_LDAPlastname[0].ToString() + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as lastname.FI@domainname.com
                case "lastname.FI@domainname":
                    str_LDAPAddress = str_LDAPAddress + str_LDAPlastname + "." + str_LDAPfirstname[0].ToString() + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as firstname.lastname@domainname.com
                case "firstname.lastname@domainname":
                    str_LDAPAddress = str_LDAPAddress + str_LDAPfirstname + "." + str_LDAPlastname + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as firstnamelastname@domainname.com
                case "firstnamelastname@domainname":
                    str_LDAPAddress = str_LDAPAddress + str_LDAPfirstname + str_LDAPlastname + "@" + m_strSMTPDomainName;
                    break;
                //Replaces SMTP email address as lastname.firstname@domainname.com
                case "lastname.firstname@domainname":
                    str_LDAPAddress = str_LDAPAddress + str_LDAPlastname + "." + str_LDAPfirstname + "@" + m_strSMTPDomainName;
                    break;
            };

            return str_LDAPAddress;
        }

        /// <summary>
        /// Returns the table value for the key, compared ignoring case, or the key itself when it
        /// is absent. A null key makes ContainsKey throw, which is logged, and null is returned.
        /// </summary>
        public string getSMTPAddress(string p_emailAddress)
        {
            try
            {
                m_objLogFile.Debug("getSMTPAddress for " + p_emailAddress);

                  if(m_objDictionary.ContainsKey(p_emailAddress))
                {
                    m_objLogFile.Debug("getSMTPAddress for found" + p_emailAddress);
                    return m_objDictionary[p_emailAddress];
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error("getSMTPAddress ->" + e.Message);
                m_objLogFile.Error("Stack Strace :: " + e.StackTrace);
            }
            return p_emailAddress;
        }

        /// <summary>
        /// Runs once before the class is first used, so the shared logger exists before any
        /// instance method logs.
        /// </summary>
        static SetSMTPFormat()
        {
            SetSMTPFormat.m_objLogFile = log4net.LogManager.GetLogger("SeySMTPFormat class");
        }
    }
}
