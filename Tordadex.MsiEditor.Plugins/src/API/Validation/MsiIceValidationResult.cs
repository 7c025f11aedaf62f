/*
 * Carries one ICE validation message, its severity, the table, column and key values it refers to,
 * and its help text and .cub file.
 */
namespace Tordadex.MsiEditor.Plugins.API.Validation
{
    public class MsiIceValidationResult
    {
        public string Ice { get; set; }

        public IceValidationMessageType Type { get; set; }

        public string Description { get; set; }

        public string Help { get; set; }

        public string Table { get; set; }

        public string Column { get; set; }

        public string[] Key { get; set; }

        public string Cub { get; set; }

        /// <summary>
        /// With Ice "X" and Description "text" this returns "X: text"; a null part prints as empty.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}: {1}", Ice, Description);
        }
    }
}
