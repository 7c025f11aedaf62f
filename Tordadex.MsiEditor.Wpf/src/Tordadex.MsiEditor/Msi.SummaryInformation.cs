using MSILayer;
using Tordadex.MsiEditor.Exceptions;

namespace Tordadex.MsiEditor
{
    public partial class Msi
    {
        /// <summary>
        /// Writes the summary information into the package, to be saved with it. A value the
        /// package refuses throws MsiException.
        /// </summary>
        public void SetSummaryInformation(SummaryInfo info)
        {
            var error = Facade.CreateFacade(Database.Handle).SetSummaryInfo(info);
            if (error != MSIERROR.ERROR_SUCCESS)
            {
                throw new MsiException(string.Format("The summary information cannot be written ({0}).", error));
            }

            info.IsChanged = false;
            SummaryInformation = new MsiSummaryInformation(info);
            IsChanged = true;
            OnMsiChanged(null, null, null, MsiChangeType.InternalData);
        }
    }
}
