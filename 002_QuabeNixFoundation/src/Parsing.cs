namespace QuabeNix.Foundation
{
    /// <summary>Splits account names given as DOMAIN\user or user@domain.</summary>
    public static class Parsing
    {
        /// <summary>The domain of the account name; "." (the local machine) when it names none.</summary>
        public static string ParseDomain(string userName)
        {
            userName = Types.MakeString(userName).Trim();
            var index = userName.IndexOf('\\');
            if (index >= 0)
                return userName.Substring(0, index);
            index = userName.LastIndexOf('@');
            return index >= 0 ? userName.Substring(index + 1) : ".";
        }

        /// <summary>The user part of the account name.</summary>
        public static string ParseUserName(string userName)
        {
            userName = Types.MakeString(userName).Trim();
            var index = userName.IndexOf('\\');
            if (index >= 0)
                return userName.Substring(index + 1);
            index = userName.LastIndexOf('@');
            return index >= 0 ? userName.Substring(0, index) : userName;
        }
    }
}
