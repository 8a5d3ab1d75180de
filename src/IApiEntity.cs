namespace MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel {

    /// <summary>
    /// Marks an entity of the service.
    /// </summary>
    public interface IApiEntity {
    }

}
