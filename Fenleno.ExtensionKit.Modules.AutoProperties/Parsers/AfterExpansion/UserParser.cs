using MFilesAPI;
using Fenleno.ExtensionKit.Modules.AutoProperties.Config;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Fenleno.ExtensionKit.Modules.AutoProperties.Parsers.AfterExpansion
{
    /// <summary>
    /// Parser used to get user information in the form [USER(operator(param))]
    /// </summary>
    public class UserParser : AfterExpansionParser
    {

        #region Enums

        /// <summary>
        /// Supported operators
        /// </summary>
        public enum Operator
        {
            /// <summary>
            /// Get email
            /// </summary>
            Email,

            /// <summary>
            /// Get user ID
            /// </summary>
            Id,

            /// <summary>
            /// Is user external
            /// </summary>
            IsExternal,

            /// <summary>
            /// Get user username
            /// </summary>
            Username
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get operator regex
        /// </summary>
        protected override string Regex
        {
            get
            {
                // Group 1 captures the operator name and group 2 everything between the first "("
                // after it and the last ")" before the closing token, because ".*" is greedy.
                return OpeningToken + AnyOfOperatorsRegex<Operator>() + "\\((.*)\\)" + ClosingToken;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Use parser for specified operator in specified parameter
        /// </summary>
        /// <param name="rule">Rule</param>
        /// <param name="expression">Expression to parse</param>
        /// <param name="vault">M-Files vault reference</param>
        public override string ParseExpression(AutoPropertyRule rule, string expression, Vault vault = null)
        {
            // Bail if we have no vault
            if (vault == null) return string.Empty;

            // Verify and use expression
            var str = expression == null ? null : expression.Trim();
            // A null or non-matching expression throws here, but a missing vault has already
            // returned an empty string above, so without a vault even malformed expressions yield
            // empty.
            if (str == null || !ContainsExpression(str)) throw new ArgumentException($"String {expression} is not a valid UserParser expression.");
            // The 100 ms timeout makes a slow match throw RegexMatchTimeoutException instead of
            // blocking. Groups.Count includes group 0 and depends only on the pattern, so it is 3
            // whenever the pattern has two capturing groups.
            var groups = new Regex(Regex ?? string.Empty, RegexOptions.None, TimeSpan.FromMilliseconds(100)).Match(str).Groups;
            if (groups.Count != 3) throw new ArgumentException($"String {expression} is not a valid UserParser expression.");

            // Get operator
            if (!Enum.TryParse(groups[1].Value, true, out Operator op))
                throw new ArgumentException($"String {groups[1].Value} is not a valid UserParser operator.");

            // Get parameters
            var strParams = ParseFunctionParams(groups[2].Value);
            // Exactly one parameter is required. Zero or several give an empty string rather than
            // an exception.
            if (strParams == null || !strParams.Any() || strParams.Count() > 1) return string.Empty;

            // Perform function
            return Function(op, strParams.First(), vault);
        }

        /// <summary>
        /// Compute result of user function
        /// </summary>
        /// <param name="op">Operator</param>
        /// <param name="name">Username/email</param>
        /// <param name="vault">Vault reference</param>
        public string Function(Operator op, string name, Vault vault)
        {
            // Get login account
            var loginAccounts = vault?.UserOperations.GetLoginAccounts();
            // An account matches on either its account name or its full name. When several match,
            // the first in the list returned by the vault wins.
            var loginAccount = loginAccounts?.Cast<LoginAccount>().FirstOrDefault(k => k.AccountName == name || k.FullName == name);

            // Get user account
            var userAccounts = vault?.UserOperations.GetUserAccounts();
            // The user account is linked through its login name, which may equal either the
            // account name or the full name of the login account found above.
            var userAccount = userAccounts?.Cast<UserAccount>().FirstOrDefault(user => loginAccount != null && (user.LoginName == loginAccount.AccountName || user.LoginName == loginAccount.FullName));

            // Bail if no user found
            if (loginAccount == null || userAccount == null) return string.Empty;

            // Email and Username come from the login account, and Id and IsExternal from the user
            // account, so both must exist.
            switch (op)
            {
                // Email
                case Operator.Email:
                    return loginAccount.EmailAddress;

                // ID
                case Operator.Id:
                    return userAccount.ID.ToString();

                // Is external
                case Operator.IsExternal:
                    // This returns "True" or "False", the inverse of InternalUser.
                    return (!userAccount.InternalUser).ToString();

                // Username
                case Operator.Username:
                    return loginAccount.UserName;

                // Unsupported operator
                default:
                    throw new ArgumentException($"{op} is not a supported UserParser operator.");
            }
        }

        #endregion

    }

}
