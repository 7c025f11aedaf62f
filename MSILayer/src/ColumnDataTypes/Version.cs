using System.Diagnostics;

namespace MSILayer.ColumnDataTypes
{
  public class Version
  {
    private readonly string version;

    public Version(string version)
    {
      this.version = version;
    }

    public Version(FileVersionInfo version)
    {
      // Builds the version from numeric parts; without a FileVersion string the result is empty.
      this.version = !string.IsNullOrEmpty(version.FileVersion)
        ? $"{version.FileMajorPart}.{version.FileMinorPart}.{version.FileBuildPart}.{version.FilePrivatePart}"
        : string.Empty;
    }

    public override string ToString()
    {
      return version;
    }
  }
}
