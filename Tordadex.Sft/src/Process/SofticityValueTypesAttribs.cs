namespace Tordadex.Sft.Process
{
    /// <summary>
    /// VRD attributes of a key taken from a capture diff: merged with the local key (si 2), or
    /// overriding it (si 3), as SftKeyEntity.Overriden sets them.
    /// </summary>
    public enum SofticityValueTypesAttribs : uint
    {
        AppData = VRDAttribs.NonDefaultValue,
        AppDataKey = VRDAttribs.VirtualValue
    }
}
