using System;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {

    /// <summary>
    /// Named role of a user.
    /// </summary>
    public class ApiRole : ApiNameEntity {
        public ApiRole() {
        }

        public ApiRole(String name) : base(name)
        {
        }
    }

}
