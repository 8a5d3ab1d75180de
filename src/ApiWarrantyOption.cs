/*
 * Extends ApiNameEntity with an integer id; the constructor passes name to the base constructor
 * and stores id.
 */
using System;

namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {

    public class ApiWarrantyOption : ApiNameEntity {
        public ApiWarrantyOption() {
        }

        public ApiWarrantyOption(String name, int id) : base(name)
        {
            this.Id = id;
        }

        public int Id { get; set; }
    }

}
