/*
 * Checks how a contact's Address and DisplayName are built. Empty and null address parts are
 * dropped, an inactive contact gets an [INACTIVE] prefix, and a contact with no company gets an
 * empty display name.
 */
using MyAdminApiLib.Seldavio.MyAdmin.MyAdminApi.ObjectModel;
using Xunit;

namespace MyAdminApiLib.Tests {
    public class ApiUserContactTests
    {
        [Fact]
        public void DisplayNameJoinsTheNonEmptyAddressParts()
        {
            var company = new ApiUserCompany("Acme", null, true);
            var contact = new ApiUserContact(1, company, "Ann", "a@b", null, null, "Main St", "", "Springfield", null, "US", "12345", false);

            Assert.Equal("Main St, Springfield, US, 12345", contact.Address);
            Assert.Equal("[INACTIVE] Acme: Ann (a@b) @ Main St, Springfield, US, 12345", contact.DisplayName);

            contact.Active = true;
            Assert.StartsWith("Acme: Ann", contact.DisplayName);

            contact.UserCompany = null;
            Assert.Equal("", contact.DisplayName);
        }
    }
}
