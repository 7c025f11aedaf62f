/*
 * Names the two installation contexts, per-user and per-machine.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels.Wizard.ImportFiles.Enums
{
  //https://msdn.microsoft.com/en-us/library/aa368008(v=vs.85).aspx
  public enum InstallationContext {
    PerUser,
    PerMachine
  }
}
