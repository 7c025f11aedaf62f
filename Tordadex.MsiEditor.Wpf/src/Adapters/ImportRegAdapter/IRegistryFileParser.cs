/*
 * Declares a disposable parser contract: ParseRegFiles takes file names, callbacks report errors,
 * progress text and completion, and getters return the errors and parsed items.
 */
namespace Tordadex.MsiEditor.Wpf.Adapters.ImportRegAdapter {
  using System;
  using System.Collections.Generic;

  public interface IRegistryFileParser : IDisposable {
    Action<string> OnErrorOrExeptionAction { get; set; }

    Action OnFinishParse { get; set; }

    Action<string> UpdateProgresText { get; set; }

    void ParseRegFiles(string[] fileNames);

    IEnumerable<string> GetErrorList();

    IEnumerable<Tordadex.MsiEditor.ImportRegistryFile.RegItem> GetParsedRegItems();

    void Dispose();
  }
}
