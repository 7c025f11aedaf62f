/*
 * Declares the host's ICE validation service. A plugin starts a run against a .cub file with
 * ValidateWithIce, receives each message through IceResultReceived and gets the run's outcome
 * through IceValidationFinished.
 */
namespace Tordadex.MsiEditor.Plugins.API.Validation
{
    /// <summary>
    /// Outcome of a whole validation run, passed to IceValidationFinished handlers.
    /// </summary>
    public enum IceValidationStatus
    {
        Success,
        Fail,
        Cancel
    }
    
    public enum IceValidationMessageType
    {
        Unknown,
        Error,
        Warning,
        Info
    }
    
    public delegate void ValidationHostIceResultReceived(MsiIceValidationResult iceValidationresult);

    public delegate void ValidationHostIceValidationFinished(IceValidationStatus iceValidationStatus);

    public interface IValidationHost
    {
        event ValidationHostIceResultReceived IceResultReceived;
        
        event ValidationHostIceValidationFinished IceValidationFinished;

        bool IsValidating { get;}
        
        void ValidateWithIce(string pathToCub);

        void StopIceValidation();

        void ClearValidationResults();

        /// <summary>
        /// Its parameters match the properties of MsiIceValidationResult one for one, with keys in
        /// place of Key.
        /// </summary>
        void SendIceError(string iceName, string[] keys, string column, string table, string help, string cub, IceValidationMessageType type, string description);
    }
}
