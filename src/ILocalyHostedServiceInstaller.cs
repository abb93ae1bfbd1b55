/*
 * Declares the two GET operations of the local service, neither of which returns a value.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace WebCompanionInstaller
{
    /// <summary>
    /// The local web service MainWindow hosts at StringUtils.InstallerWcfHostURL.
    /// </summary>
    [ServiceContract]
    public interface ILocalyHostedServiceInstaller
    {
        /// <summary>
        /// Query values bind by name: "GetDropDownValues?homepage=a&amp;search=b" gives homepage
        /// "a" and search "b", and a missing value comes in as null.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "GetDropDownValues?homepage={homepage}&search={search}")]
        void GetDropDownValues(string homepage, string search);

        [OperationContract]
        [WebGet(UriTemplate = "ChangeScreen")]
        void ChangeScreen();
    }
}
