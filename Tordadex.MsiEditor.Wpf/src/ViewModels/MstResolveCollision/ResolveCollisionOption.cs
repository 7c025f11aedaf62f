/*
 * Lists the options for resolving a collision and the two dialog kinds.
 */
namespace Tordadex.MsiEditor.Wpf.ViewModels.MstResolveCollision {
  public enum ResolveCollisionOption {
    None,
    MoveChanges,
    DiscardChanges
  }

  public enum ResolveCollisionDialogType {
    NewCreate,
    Apply
  }
}
