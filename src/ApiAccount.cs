using System;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {

    /// <summary>
    /// Named account of a user.
    /// </summary>
    public class ApiAccount : ApiNameEntity {
        public ApiAccount() {
        }

        public ApiAccount(String name) : base(name)
        {
        }
    }

}
