/*
 * Extends ApiNameEntity with an id, an account and an active flag. The constructor passes name to
 * the base and sets the account and the flag through their properties.
 */
using System;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {
    public class ApiUserCompany : ApiNameEntity {
        private ApiAccount account;
        private bool active;

        public ApiUserCompany() {
        }

        public ApiUserCompany(String name, ApiAccount account, bool active) : base(name)
        {
            this.Account = account;
            this.Active = active;
        }

        /// <summary>
        /// No constructor sets Id, so it stays 0 until assigned.
        /// </summary>
        public int Id { get; set; }

        public ApiAccount Account
        {
            get { return account; }
            set { account = value; }
        }

        public bool Active
        {
            get { return active; }
            set { active = value; }
        }

    }

}
