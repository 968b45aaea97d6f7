using IxvaNix.Bypass.Mobile.Core.Helpers;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Dependencies;
using IxvaNix.Bypass.Mobile.Core.Interfaces.Services;
using IxvaNix.Bypass.Mobile.Core.Resources;

namespace IxvaNix.Bypass.Mobile.UI.PageModels
{
/// <summary>
/// Orientation Aware BasePageModel Class.
/// </summary>
    public class OrientationAwareBasePageModel : BasePageModel
  {
    private OrientationType landscape;

    /// <summary>
    /// Gets or sets the type of the orientation.
    /// </summary>
    /// <value>The type of the orientation.</value>
    public OrientationType OrientationType
    {
      get => landscape;
      set
      {
        if(landscape == value)
          return;

        landscape = value;
        RaisePropertyChanged(nameof(OrientationType));
      }
    }

    /// <summary>
    /// This adds nothing to BasePageModel except the bindable OrientationType. Setting the same
    /// value raises no change notification.
    /// </summary>
    public OrientationAwareBasePageModel(ICoreServices coreServices, INotificationScheduler notificatonScheduler) :
      base(coreServices, notificatonScheduler)
    {

    }
  }
}
