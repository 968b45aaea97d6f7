/*
 * Data carried by a broadcast event: id, name, priority, classification and category are
 * read-only, while alert data, enter or exit state, a base64 image, three display lines and
 * remaining miles are settable.
 */
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces
{
    public interface IBroadcastEvent 
    {
        string Id { get; }

        string Name { get; }

        Priority Priority { get; }

        BroadcastClassification AlertType { get; }

        string AlertTypeCategory { get; }

        string AlertData { get; set; }

        IsEnterOrExit EnterOrExit { get; set; }

        string AlertImageBase64 { get; set; }

        string DisplayText1 { get; set; }

        string DisplayText2 { get; set; }

        string DisplayText3 { get; set; }

        string MilesRemaining { get; set; }
    }

}
