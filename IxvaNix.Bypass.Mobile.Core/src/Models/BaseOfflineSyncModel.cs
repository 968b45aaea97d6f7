/*
 * Base for sync models: a string Id plus an abstract Version that concrete subclasses must
 * override.
 */
namespace IxvaNix.Bypass.Mobile.Core.Models
{
    public abstract class BaseOfflineSyncModel
    {
        public string Id { get; set; }

        public abstract string Version { get; set; }
    }
}
