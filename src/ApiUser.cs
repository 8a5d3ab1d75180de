/*
 * Extends ApiNameEntity with a user id, a session id, a last logon time and lists of accounts and
 * roles. Each value is kept in a private backing field behind a plain get/set property.
 */
using System;
using System.Collections.Generic;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class ApiUser : ApiNameEntity {
        private Guid userId;
        private Guid sessionId;

        /// <summary>
        /// Nullable, so an unknown last logon reads as null instead of DateTime.MinValue.
        /// </summary>
        private DateTime? lastLogonDate;
        private IList<ApiAccount> accounts;
        private IList<ApiRole> roles;

        public ApiUser() {
        }

        /// <summary>
        /// SessionId has no parameter, so it stays Guid.Empty after construction. The lists are
        /// stored by reference, not copied, and name goes to the base constructor.
        /// </summary>
        public ApiUser(String name, Guid userId, DateTime? lastLogonDate, IList<ApiAccount> accounts, IList<ApiRole> roles) : base(name)
        {
            this.UserId = userId;
            this.lastLogonDate = lastLogonDate;
            this.Accounts = accounts;
            this.Roles = roles;
        }

        public Guid UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public Guid SessionId
        {
            get { return sessionId; }
            set { sessionId = value; }
        }

        public DateTime? LastLogonDate
        {
            get { return lastLogonDate; }
            set { lastLogonDate = value; }
        }

        public IList<ApiAccount> Accounts
        {
            get { return accounts; }
            set { accounts = value; }
        }

        public IList<ApiRole> Roles
        {
            get { return roles; }
            set { roles = value; }
        }
    }

}
