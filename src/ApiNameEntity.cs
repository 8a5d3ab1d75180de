using System;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {

    /// <summary>
    /// Base of the service's named entities.
    /// </summary>
    public class ApiNameEntity {
        public ApiNameEntity() {
        }

        public ApiNameEntity(String name)
        {
            this.Name = name;
        }

        public string Name { get; set; }
    }

}
